/*
 * Central constants for the client: file names, connection-description fragments, help page
 * addresses, registration limits, session-info keys, metric names, window sizes, switch-back
 * launcher values and structured log markers. Every member is a compile-time const, so any other
 * assembly that uses one embeds its value when compiled and must be rebuilt after a change.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

public static class ApplicationConstants
{
    public const string DefaultProductVersion = "0.0.0";
    /// <summary>
    /// WindowsPlatform and Platform hold the same text but are separate constants, so editing one
    /// leaves the other unchanged.
    /// </summary>
    public const string WindowsPlatform = "Windows";
    public const string Platform = "Windows";

    /// <summary>
    /// Differs from LegacyUserSettingsFileName, so both settings files can sit side by side in one
    /// folder.
    /// </summary>
    public const string SettingsFileName = "UserSettings.WorkSpacesPersonal.json";
    public const string SessionHistoryFileName = "session_history.json";

    /// <summary>
    /// Joined as ProtocolPrefix, transport, IP suffix and gateway suffix, for example
    /// TransportQuicUdp + IpVersionIpv4Suffix + GatewayNlbSuffix gives "QUIC/UDP/IPv4 (via NLB)".
    /// IP suffixes start with a slash and gateway suffixes with a space so the pieces join without
    /// extra separators.
    /// </summary>
    public const string TransportQuicUdp = "QUIC/UDP";
    public const string TransportWebSocketTcp = "WebSocket/TCP";
    public const string IpVersionIpv4Suffix = "/IPv4";
    public const string IpVersionIpv6Suffix = "/IPv6";
    public const string GatewayAgaSuffix = " (via AGA)";
    public const string GatewayNlbSuffix = " (via NLB)";
    public const string ProtocolPrefix = "DCV over ";

    public const string LegacyUserSettingsFileName = "UserSettings.json";

    public const string SectionLabelGeneral = "General";
    public const string SectionLabelConnection = "Connection";
    public const string SectionLabelHelp = "Help";
    public const string SectionLabelLanguage = "Language";
    public const string SectionLabelAbout = "About";

    /// <summary>
    /// Includes the trailing "://", so it matches as a whole URI prefix rather than as a bare
    /// scheme name.
    /// </summary>
    public const string WorkspacesUriScheme = "workspaces://";
    /// <summary>
    /// SupportDocsUrl and UserGuideUrl are the same address; ReleaseNotesUrl and
    /// KnownLimitationsUrl point to fragments of that same page.
    /// </summary>
    public const string SupportDocsUrl = "https://docs.vendor.example/workspaces/latest/userguide/windows-client.html";
    public const string UserGuideUrl = "https://docs.vendor.example/workspaces/latest/userguide/windows-client.html";
    public const string ReleaseNotesUrl = "https://docs.vendor.example/workspaces/latest/userguide/windows-client.html#windows-release-notes";
    public const string KnownLimitationsUrl = "https://docs.vendor.example/workspaces/latest/userguide/windows-client.html#windows-known-issues";
    public const string TermsOfServiceUrl = "https://clients.vendor.example/app-terms.html";
    public const string PrivacyPolicyUrl = "https://www.vendor.example/privacy/";

    /// <summary>
    /// URL of the English Third-Party Notices page.
    /// </summary>
    public const string ThirdPartyNoticesUrl =
        "https://cdn.vendor.example/Licenses/workspaces-personal/windows.html";

    /// <summary>
    /// The cap and the counter threshold are unrelated constants in code; with a cap of 50, the
    /// threshold of 47 leaves three slots before the cap.
    /// </summary>
    public const int MaxSavedRegistrations = 50;
    // NOTE: If MaxSavedRegistrations changes, update this threshold accordingly
    public const int SavedRegistrationsCounterThreshold = 47;
    public const string RegistrationListFileName = "RegistrationList.json";
    /// <summary>
    /// The V2 list name differs from RegistrationListFileName, so both files can exist in the same
    /// folder at once.
    /// </summary>
    public const string RegistrationListV2FileName = "RegistrationList.WorkSpacesPersonal.json";

    /// <summary>
    /// Session-info keys are display-style text with spaces and mixed case, so changing the wording
    /// also changes the key. StatusRaw is a separate key from Status.
    /// </summary>
    public const string SessionInfoKeyUsername = "Username";
    public const string SessionInfoKeyWorkspaceName = "WorkSpace Name";
    public const string SessionInfoKeyWorkspaceId = "WorkSpace ID";
    public const string SessionInfoKeyStatus = "Status";
    public const string SessionInfoKeyStatusRaw = "StatusRaw";
    public const string SessionInfoKeyIpAddress = "WorkSpace IP Address";
    public const string SessionInfoKeyComputeType = "Compute Type";
    public const string SessionInfoKeyRegistrationCode = "Registration Code";
    public const string SessionInfoKeyRegion = "Region";
    public const string SessionInfoKeyProtocol = "Protocol";
    public const string SessionInfoKeyClientDeviceId = "Client Device ID";
    public const string SessionInfoKeyRecentSessions = "Recent Sessions";

    public const string DcvSdkAssemblyName = "DcvWpf";
    public const string UnknownVersion = "Unknown";

    public const string LauncherPreferenceFileName = "LauncherPreference.json";

    /// <summary>
    /// Switch-back feedback context file, distinct from
    /// <see cref="LauncherPreferenceFileName"/>.
    /// </summary>
    public const string SwitchBackFeedbackContextFileName = "SwitchBackFeedbackContext.json";

    /// <summary>
    /// Metric names are exact identifier strings, so a changed value is a different metric name.
    /// </summary>
    public const string MetricCobrandingCustomizationServicesCalled = "CobrandingCustomizationServicesCalled";

    public const string MetricThirdPartyNoticeDeclined = "ThirdPartyNoticeDeclined";

    public const string MetricThirdPartyNoticeAccepted = "ThirdPartyNoticeAccepted";

    public const string MetricSavedRegistrationsCount = "SavedRegistrationsCount";

    public const string MetricThirdPartyNoticeSaveFailed = "ThirdPartyNoticeSaveFailed";

    public const string ApplicationDisplayName = "Amazon WorkSpaces";

    /// <summary>
    /// Design-time size of the main window.
    /// </summary>
    public const double MainWindowDesignWidth = 880.0;
    /// <summary>
    /// The design size is 880 by 740. Owned dialogs cap at 450 wide with their content at 400,
    /// which leaves 50 for the dialog around the content.
    /// </summary>
    public const double MainWindowDesignHeight = 740.0;

    /// <summary>
    /// Fixed max width for modal/owned dialogs.
    /// </summary>
    public const double OwnedDialogMaxWidth = 450.0;

    /// <summary>
    /// Max width for the <b>content</b> ScrollViewer inside the springboard dialog,
    /// narrower than <see cref="OwnedDialogMaxWidth"/>.
    /// </summary>
    public const double OwnedDialogContentMaxWidth = 400.0;

    public const string LauncherExecutableName = "workspaces.exe";
    /// <summary>
    /// SwitchBackLogMarkerLaunching spells out this flag literally rather than referencing it, so
    /// the two must be kept in step by hand.
    /// </summary>
    public const string SwitchBackSurveyCliFlag = "--switch-back-survey";

    // The same file must be bundled at WebTheme/<name> as a local fallback for offline clients.
    public const string SpringboardLightCssFileName = "workspaces_springboard_light_v1.css";
    public const string SpringboardDarkCssFileName = "workspaces_springboard_dark_v1.css";
    public const string LocalLightCssFileName = "webview-theme-light.css";
    public const string LocalDarkCssFileName = "webview-theme-dark.css";

    // Structured log markers consumed by the switch-back feedback pipeline. Do not reword.
    // Format args in braces: {Value}, {ExceptionType}, {Message}.
    public const string SwitchBackLogMarkerLauncherPrefFlipped = "[LauncherPreference] Flipped useNewUI={Value}";
    /// <summary>
    /// Flipped takes one argument, {Value}; WriteFailed takes two, {ExceptionType} then {Message}.
    /// </summary>
    public const string SwitchBackLogMarkerLauncherPrefWriteFailed = "[LauncherPreference] WriteFailed exception={ExceptionType} message={Message}";

    public const string SwitchBackLogMarkerConfirmed = "[SwitchBack] Confirmed";

    public const string SwitchBackLogMarkerLaunching = "[MainWindowViewModel] Launching launcher with --switch-back-survey";
}
