/*
 * State names for the pre-session workflow, as plain strings for the string-state machine that
 * IWorkflowDefinition configures. Each value equals its member name, and many equal
 * WorkflowConstants step names. Completed, Cancelled and Error are listed alongside the working
 * states; the state a run starts in is set by IWorkflowDefinition.InitialState.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

public static class PreSessionStates
{
    public const string CheckSavedRegistration = "CheckSavedRegistration";
    public const string ShowRegistration = "ShowRegistration";
    public const string GetAuthInfo = "GetAuthInfo";
    public const string PersistRegistration = "PersistRegistration";
    public const string DescribeClientCustomization = "DescribeClientCustomization";
    public const string Authenticating = "Authenticating";
    public const string ResolveAuthMethod = "ResolveAuthMethod";
    public const string SsoAuth = "SsoAuth";
    public const string WarpDriveAuth = "WarpDriveAuth";
    public const string DeviceAuth = "DeviceAuth";
    public const string Authenticate = "Authenticate";
    public const string PostAuthentication = "PostAuthentication";
    public const string GetResources = "GetResources";
    public const string PerformResourceAction = "PerformResourceAction";
    public const string Completed = "Completed";
    public const string Cancelled = "Cancelled";
    public const string Error = "Error";
}
