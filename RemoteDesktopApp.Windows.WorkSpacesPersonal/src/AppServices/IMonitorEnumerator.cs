/*
 * Returns the connected monitors as a read-only list of MonitorInfo entries.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface IMonitorEnumerator
    {
        IReadOnlyList<MonitorInfo> GetConnectedMonitors();
    }
}
