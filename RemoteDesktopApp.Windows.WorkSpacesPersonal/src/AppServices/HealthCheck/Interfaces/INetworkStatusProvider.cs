/*
 * Reports the current OS network connectivity as a single NetworkConnectivityLevel value.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces
{
    public interface INetworkStatusProvider
    {
        NetworkConnectivityLevel GetNetworkConnectivityLevel();
    }
}
