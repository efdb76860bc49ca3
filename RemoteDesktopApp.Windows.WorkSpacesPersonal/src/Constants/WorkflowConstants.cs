/*
 * String constants for the pre-session workflow: context keys of the kind IWorkflowContext stores
 * values under, step names, connection-step labels and status texts. Several values coincide
 * across these groups and with PreSessionStates; for example, "GetAuthInfo" is at once a step
 * name, a connection step and a state.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

public static class WorkflowConstants
{
    public const string ContextKeyRegistrationCode = "RegistrationCode";
    public const string ContextKeyResolvedRegionKey = "ResolvedRegionKey";
    public const string ContextKeyRegistrationType = "RegistrationType";
    public const string ContextKeyRegistrationName = "RegistrationName";
    public const string ContextKeyGetAuthInfoResult = "GetAuthInfoResult";
    public const string ContextKeyLastError = "LastError";
    public const string ContextKeyWorkflowError = "WorkflowError";
    public const string ContextKeySelectedAuthMethod = "SelectedAuthMethod";
    public const string ContextKeyLatestAuthDetails = "LatestAuthDetails";
    public const string ContextKeyAuthenticateResult = "AuthenticateResult";
    public const string ContextKeySessionContext = "SessionContext";
    public const string ContextKeyGetResourcesResult = "GetResourcesResult";
    public const string ContextKeyClientCustomizationResult = "ClientCustomizationResult";
    public const string ContextKeyUriUsername = "UriUsername";
    public const string ContextKeyUriMfaCode = "UriMfaCode";
    public const string ContextKeyForceFreshSignIn = "ForceFreshSignIn";
    /// <summary>
    /// Auth method used by the Keep Me Signed-In fallback path.
    /// </summary>
    public const string ContextKeyFallbackAuthMethod = "FallbackAuthMethod";
    /// <summary>
    /// Persisted username hint used to prefill the sign-in page.
    /// </summary>
    public const string ContextKeySavedUserName = "ContextKeySavedUserName";
    public const string ContextKeyIsSsoSession = "IsSsoSession";

    /// <summary>
    /// Step names match the PreSessionStates texts for ShowRegistration, GetAuthInfo, SsoAuth,
    /// WarpDriveAuth, DeviceAuth, Authenticate, GetResources, DescribeClientCustomization and
    /// PerformResourceAction.
    /// </summary>
    public const string StepNameShowRegistration = "ShowRegistration";
    public const string StepNameGetAuthInfo = "GetAuthInfo";
    public const string StepNameSsoAuth = "SsoAuth";
    public const string StepNameWarpDriveAuth = "WarpDriveAuth";
    public const string StepNameAuthenticate = "Authenticate";
    public const string StepNameGetResources = "GetResources";
    public const string StepNameDescribeClientCustomization = "DescribeClientCustomization";
    public const string StepNameDeviceAuth = "DeviceAuth";
    /// <summary>
    /// AllocateResourceResult, AuthPageRefreshRequested and ConnectionStep are context keys, placed
    /// among the step and connection-step names.
    /// </summary>
    public const string ContextKeyAllocateResourceResult = "AllocateResourceResult";
    public const string ContextKeyAuthPageRefreshRequested = "AuthPageRefreshRequested";
    public const string ContextKeyConnectionStep = "ConnectionStep";
    public const string ConnectionStepGetAuthInfo = "GetAuthInfo";
    /// <summary>
    /// ConnectionStepSSOAuth is "SSOAuth" while StepNameSsoAuth is "SsoAuth", so an ordinal
    /// comparison treats them as different strings.
    /// </summary>
    public const string ConnectionStepSSOAuth = "SSOAuth";
    public const string ConnectionStepWarpDriveAuth = "WarpDriveAuth";
    public const string ConnectionStepDeviceAuth = "DeviceAuth";
    public const string ConnectionStepAuthenticate = "Authenticate";
    public const string ConnectionStepGetResources = "GetResources";
    /// <summary>
    /// Streaming has no matching step name and no PreSessionStates entry.
    /// </summary>
    public const string ConnectionStepStreaming = "Streaming";
    public const string ContextKeySmartCardAuth = "SmartCardAuth";
    public const string ContextKeyLoginTimeTracker = "LoginTimeTracker";

    public const string StepNamePerformResourceAction = "PerformResourceAction";

    // Sub-statuses reported while the workspace is being started or connected.
    public const string StatusStartingWorkSpace = "StartingWorkSpace";
    public const string StatusConnectingWorkSpace = "ConnectingWorkSpace";
    public const string StatusStreamingHandoff = "StreamingHandoff";
    public const string StatusDisconnectingWorkSpace = "DisconnectingWorkSpace";
}
