/*
 * Disposable source of the DebouncedNetworkChanged event. It is started with a token, and a
 * pending debounce can be cancelled or the whole thing stopped.
 */
using System;
using System.Threading;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces
{
    public interface INetworkChangeDebouncer : IDisposable
    {
        event Action? DebouncedNetworkChanged;
        void Start(CancellationToken cancellationToken);
        void CancelDebounce();
        void Stop();
    }
}
