/*
 * String keys of the kind the Dictionary<string, object> parameters of IWorkSpacesMainRouter take;
 * each value equals its member name.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

public static class NavigationConstants
{
    public const string Tcs = "Tcs";
    public const string AuthMethod = "AuthMethod";
    public const string Error = "Error";
    public const string CancellationToken = "CancellationToken";
    public const string PrefillRegistrationCode = "PrefillRegistrationCode";
    public const string PrefillName = "PrefillName";
    public const string PostSsoAuth = "PostSsoAuth";
    public const string Cts = "Cts";
    public const string OrgName = "OrgName";
    /// <summary>
    /// RegistrationCode, UriUsername, UriMfaCode and WorkflowError have the same text as
    /// WorkflowConstants context keys, so the same string appears in both sets.
    /// </summary>
    public const string RegistrationCode = "RegistrationCode";
    public const string LogoUrl = "LogoUrl";
    public const string ForgotPasswordUrl = "ForgotPasswordUrl";
    public const string LoginMessages = "LoginMessages";
    public const string UriUsername = "UriUsername";
    public const string UriMfaCode = "UriMfaCode";
    public const string WorkflowError = "WorkflowError";
    public const string WorkspaceResourceId = "WorkspaceResourceId";
    public const string DisconnectReasonCategory = "DisconnectReasonCategory";
    public const string IsAuthExpired = "IsAuthExpired";
    /// <summary>
    /// AuthExpiryTimestampMs carries its unit, milliseconds, in its name; IsAuthExpired is a
    /// separate flag key.
    /// </summary>
    public const string AuthExpiryTimestampMs = "AuthExpiryTimestampMs";
    // True when the authorizing method is federated (SSO) sign-in.
    public const string IsFederatedAuth = "IsFederatedAuth";
}
