using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Routing decision after a pre-auth workflow failure: back to the workspace list
/// (<c>ErrorView</c>) or to the registration page (<c>Registration</c>).
/// </summary>
public enum ConnectionFailureRoute
{
    /// <summary>
    /// A pre-auth failure leads either to the workspace list or to the registration page.
    /// </summary>
    ErrorView,
    Registration,
}
