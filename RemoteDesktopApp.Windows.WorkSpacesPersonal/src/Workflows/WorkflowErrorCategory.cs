namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>
/// Error categories for the workflow; each selects what is shown on failure. Domain-level error
/// category carried in the workflow context.
/// </summary>
public enum WorkflowErrorCategory
{
    /// <summary>
    /// Generic is the fallback for null and for any code that no switch arm names.
    /// </summary>
    Generic,
    UnsupportedProtocol,
    UnresponsiveWorkspace,
    SignInPageLoadFailed,
    PlatformNotAuthorized,
    /// <summary>
    /// Connectivity covers exactly the codes IsNetworkError accepts; the two lists must be changed
    /// together to stay aligned.
    /// </summary>
    Connectivity,
    InvalidRegistrationCode,
    AuthenticationFailed,
    AuthorizationFailed,
    WorkspaceUnavailable,
    WorkspaceMaintenance,
    VersionMismatch,
    /// <summary>
    /// ServiceUnavailable is reached from several unrelated codes, so the broker code stored beside
    /// it is what tells them apart.
    /// </summary>
    ServiceUnavailable,
    WorkspacePoolNotSupported,
}
