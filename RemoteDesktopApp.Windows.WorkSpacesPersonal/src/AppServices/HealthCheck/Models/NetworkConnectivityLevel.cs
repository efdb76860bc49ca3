/*
 * Connectivity levels; None is the zero default, so an unset field reads as no connectivity.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models
{
    /// <summary>
    /// OS-level network connectivity.
    /// </summary>
    public enum NetworkConnectivityLevel
    {
        None,
        LocalAccess,
        ConstrainedInternetAccess,
        InternetAccess,
    }
}
