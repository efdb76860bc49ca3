namespace RemoteDesktopApp.Windows.WorkSpacesPersonal;

/// <summary>
/// Broker auth provider names (the wire values of the library's broker constants).
/// </summary>
public static class EUCConstants
{
    public const string ProviderSSO = "SSO";
    public const string ProviderIDC = "IDC";
}
