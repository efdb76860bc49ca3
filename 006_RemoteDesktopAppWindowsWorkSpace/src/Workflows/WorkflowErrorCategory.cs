namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>
/// Error categories for the workflow; each selects what is shown on failure.
/// </summary>
public enum WorkflowErrorCategory
{
    Generic,
    UnsupportedProtocol,
    UnresponsiveWorkspace,
    SignInPageLoadFailed,
    PlatformNotAuthorized,
    Connectivity,
    InvalidRegistrationCode,
    AuthenticationFailed,
    AuthorizationFailed,
    WorkspaceUnavailable,
    WorkspaceMaintenance,
    VersionMismatch,
    ServiceUnavailable,
    WorkspacePoolNotSupported,
}
