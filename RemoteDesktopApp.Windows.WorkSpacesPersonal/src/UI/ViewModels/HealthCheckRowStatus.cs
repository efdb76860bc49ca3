/*
 * Five health-check row statuses; Pending is the default zero value.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

public enum HealthCheckRowStatus
{
    Pending,
    InProgress,
    Success,
    Warning,
    Failed
}
