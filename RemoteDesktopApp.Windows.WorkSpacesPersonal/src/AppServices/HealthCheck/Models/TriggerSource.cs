/*
 * Identifies what started a health-check cycle; Periodic is the zero default.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models
{
    public enum TriggerSource
    {
        Periodic,
        OnDemand,
        NetworkChange,
        RegistrationChange,
    }
}
