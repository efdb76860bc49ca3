using System;
using System.Threading.Tasks;

namespace WorkSpacesClient.Common.UseCases.DesktopDeviceRedirectionUseCase
{
    /// <summary>
    /// Tells the device redirection dialog when USB devices are plugged in or removed.
    /// </summary>
    public interface IUsbDevicesWatcher : IDisposable
    {
        event Func<Task> DeviceListChanged;
        void Start();
        void Stop();
    }
}
