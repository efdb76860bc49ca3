/*
 * String tokens and integer ranks for broker authentication: method kinds, credential capture
 * modes, provider names and one priority per authentication kind.
 */
namespace EUCRemoteDesktopLib.Internal.Entities;

internal static class WsBrokerConstants
{
    public const string OAuth = "OAUTH";
    public const string Token = "TOKEN";
    public const string Certificate = "CERTIFICATE";
    public const string MethodTypeUser = "USER";
    public const string MethodTypeReauthenticate = "REAUTHENTICATE";
    public const string MethodTypeDevice = "DEVICE";
    public const string DONT_CAPTURE_CREDS = "DONT_CAPTURE_CREDS";
    public const string CAPTURE_CREDS = "CAPTURE_CREDS";
    public const string SSOAuthProvider = "SSO";
    public const string IDCAuthProvider = "IDC";
    public const string SamlIamAuthProvider = "SAML_IAM";
    public const string WarpDriveAuthProvider = "WARP_DRIVE";

    /// <summary>
    /// Known kinds rank 0 to 4. Unknown uses int.MaxValue, so in an ascending order it always sorts
    /// after every listed kind.
    /// </summary>
    public const int DeviceAuthenticationPriority = 0;
    public const int ReconnectAuthenticationPriority = 1;
    public const int ReauthenticateAuthenticationPriority = 2;
    public const int SSOAuthenticationPriority = 3;
    public const int WarpDriveAuthenticationPriority = 4;
    public const int UnknownAuthenticationPriority = int.MaxValue;
}
