/*
 * Defines the fixed string names under which the client's metrics are recorded, plus two enums for
 * a metric's outcome and for the log level of metrics I/O. MetricName holds only const strings,
 * grouped by area: operation results, login timing, session and health-check figures, updates,
 * menu and settings actions, URI triggers, version-switch prompts and experience policy. Because
 * they are compile-time constants, each caller's assembly gets the literal copied in, so a changed
 * value only takes effect in assemblies rebuilt against it. Several member names differ from the
 * string they emit, and recorded data carries the value, not the name.
 */
namespace Amazon.CalmeNix.Metrics
{
    /// <summary>
    /// Has no state or methods, only const strings. A reference to one costs nothing at run time
    /// and yields the same literal everywhere it is used. Renaming a member breaks callers at
    /// compile time, while changing a value silently starts a new metric series.
    /// </summary>
    public static class MetricName
    {
        /*
         * Common names for metrics. Please add more to the list as new metric should be added. This helps ensuring
         * standardization of metric names.
        */

        public const string Success = "Success";
        /// <summary>
        /// Success, Error and Fault have the same text as the MetricOutcome member names below.
        /// Calling ToString() on an outcome therefore produces the same string as the matching
        /// constant here.
        /// </summary>
        public const string Error = "Error";
        public const string Fault = "Fault";
        public const string OpTime = "OpTime";
        public const string NumEntries = "NumEntries";
        public const string StartAttempts = "StartAttempts";
        public const string Cancel = "Cancel";

        public const string LoginTime = "LoginTime";
        public const string LoginWithStartTime = "LoginWithStartTime";

        /// <summary>
        /// The smart-card variants are separate names rather than a tag on LoginTime and
        /// LoginWithStartTime. They are recorded as their own series and never add to the plain
        /// login figures.
        /// </summary>
        public const string LoginTimeSmartCard = "LoginTimeSmartCard";
        public const string LoginWithStartTimeSmartCard = "LoginWithStartTimeSmartCard";

        public const string Disconnect = "Disconnect";
        public const string UsageTime = "UsageTime";

        /// <summary>
        /// The recorded value here is "SessionRtTime", and InSessionStatistics on the next line
        /// also records a value that differs from its member name. Anyone querying recorded data
        /// must search by the string value rather than the constant's name.
        /// </summary>
        public const string SessionRtt = "SessionRtTime";
        public const string InSessionStatistics = "InSessionStatitistics";
        public const string InSessionCpu = "InSessionCpu";
        public const string InSessionMem = "InSessionMem";

        public const string WorkspaceDisconnect = "WorkspaceDisconnect";
        public const string UserDisconnect = "UserDisconnect";
        public const string ProtocolDisconnect = "ProtocolDisconnect";

        public const string Launch = "Launch";

        public const string Crash = "Crash";
        public const string UnhandledException = "UnhandledException";
        public const string UnhandledExceptionNoCrash = "UnhandledExceptionNoCrash";
        public const string RememberMe = "RememberMe";
        public const string SavedRegistration = "SavedRegistration";
        public const string JsonException = "JsonException";

        /// <summary>
        /// The Hc members drop that prefix in their values: HcNetworkError records "NetworkError"
        /// and HcTcpError records "TcpError". HcRtt records "SsgRtTime", which shares no word with
        /// its member name, so map back through this table rather than guessing from the value.
        /// </summary>
        public const string HcNetworkError = "NetworkError";
        public const string HcInternetError = "InternetError";
        public const string HcBrokerError = "BrokerError";

        public const string HcTcpError = "TcpError";
        public const string HcUdpError = "UdpError";
        public const string HcRtt = "SsgRtTime";

        public const string HcUnhealthy = "Unhealthy";

        /// <summary>
        /// IPv6Fallback and IPv6FallbackLatency are two distinct names, so a count and a duration
        /// for the same event land in separate series.
        /// </summary>
        public const string IPv6Fallback = "IPv6Fallback";
        public const string IPv6FallbackLatency = "IPv6FallbackLatency";

        public const string WdPageLoadNetworkError = "WdPageLoadNetworkError";
        public const string UnifiedSignInPageLoadNetworkError = "UnifiedSignInPageLoadNetworkError";

        public const string StreamingFallbackCount = "StreamingFallbackCount";

        public const string ReachableDCVEndpointPercentage = "ReachableDCVEndpointPercentage";

        //In-flight Updates
        public const string CheckForUpdatesHeartBeat = "CheckForUpdatesHeartBeat";
        /// <summary>
        /// The in-flight update names are plain strings with no shared prefix. They can only be
        /// told apart from the menu-action names further down by their text, so new update names
        /// should avoid reusing words like Download or Installation already in use here.
        /// </summary>
        public const string UpdateDisabledExternally = "UpdateDisabledExternally";
        public const string FeedUrlUnreachable = "FeedUrlUnreachable";
        public const string CheckForUpdatesError = "CheckForUpdatesError";
        public const string CustomOverrideStatusUnknown = "CustomOverrideStatusUnknown";
        public const string DownloadStarted = "DownloadStarted";
        public const string DownloadCompleted = "DownloadCompleted";
        public const string DownloadDuration = "DownloadDuration";
        public const string DownloadRetryAttempt = "DownloadRetryAttempt";
        public const string DownloadSkippedInsufficientDiskSpace = "DownloadSkippedInsufficientDiskSpace";
        public const string InvalidInstallerSignature = "InvalidInstallerSignature";
        public const string UpdateBlockedByRunningWorkSpaces = "UpdateBlockedByRunningWorkSpaces";
        public const string UpdateInstallationDelay = "UpdateInstallationDelay";
        public const string InstallationSuccess = "InstallationSuccess";
        public const string InstallationFailure = "InstallationFailure";
        public const string WorkSpacesStatusError = "WorkSpacesStatusError";
        public const string NewRegistration = "NewRegistration";

        public const string AboutWorkSpaces = "AboutWorkSpaces";
        public const string DisconnectWorkSpace = "DisconnectWorkSpace";
        /// <summary>
        /// RestartWorkSpace records just "Restart", unlike neighbours such as RebuildWorkSpace and
        /// TerminateWorkSpace, which keep the full member name as their value.
        /// </summary>
        public const string RestartWorkSpace = "Restart";
        public const string EnterFullScreen = "EnterFullScreen";
        public const string SendCtrlAltDelete = "SendCtrlAltDelete";
        public const string ManageLogin = "ManageLogin";
        public const string ManageProxy = "ManageProxy";
        public const string ChangeHardwareAcceleration = "ChangeHardwareAcceleration";
        /// <summary>
        /// ChangeLanguage and the later LanguageChange hold different strings. Events sent under
        /// one never appear in the other's series, even though the names read alike.
        /// </summary>
        public const string ChangeLanguage = "ChangeLanguage";
        public const string ChangeComputeType = "ChangeComputeType";
        public const string ChangeDiskSize = "ChangeDiskSize";
        public const string SwitchRunningMode = "SwitchRunningMode";
        public const string RebuildWorkSpace = "RebuildWorkSpace";
        public const string TerminateWorkSpace = "TerminateWorkSpace";
        public const string CheckNetworkHealth = "CheckNetworkHealth";
        public const string AboutMyWorkSpace = "AboutMyWorkSpace";
        public const string SendFeedback = "SendFeedback";
        public const string OpenUserGuide = "OpenUserGuide";
        public const string DeviceRedirection = "DeviceRedirection";
        public const string StreamingSettings = "StreamingSettings";
        public const string ChangeAutoLogUpload = "ChangeAutoLogUpload";
        public const string ModifierKeySettings = "ModifierKeySettings";
        public const string FileTransfer = "FileTransfer";
        public const string ChangeTheme = "ChangeTheme";
        public const string ChangeIpv6 = "ChangeIpv6";
        public const string ChangeHighDpi = "ChangeHighDpi";
        public const string OpenWorkSpacesMenu = "OpenWorkSpacesMenu";
        public const string OpenSettings = "OpenSettings";
        public const string OpenSendFeedback = "OpenSendFeedback";
        /// <summary>
        /// ReturnToClassic is a single menu-action name. The ReturnToClassic-prefixed prompt names
        /// further down are separate strings and are not counted under this one.
        /// </summary>
        public const string ReturnToClassic = "ReturnToClassic";
        public const string OpenHealthCheck = "OpenHealthCheck";
        public const string ChangeQuicUdp = "ChangeQuicUdp";
        public const string ChangeProxyMode = "ChangeProxyMode";
        public const string ResetConnectionSettings = "ResetConnectionSettings";
        public const string ChangeFullscreenMode = "ChangeFullscreenMode";
        public const string SelectFullscreenMonitor = "SelectFullscreenMonitor";
        public const string SendLogs = "SendLogs";
        public const string CopyClientId = "CopyClientId";
        public const string CopyReferenceCode = "CopyReferenceCode";
        public const string ChangeSettingsSection = "ChangeSettingsSection";
        public const string SaveProxySettings = "SaveProxySettings";
        public const string OpenSystemProxySettings = "OpenSystemProxySettings";
        public const string SelectWorkSpace = "SelectWorkSpace";
        public const string SetDefaultWorkSpace = "SetDefaultWorkSpace";
        public const string RenameWorkSpace = "RenameWorkSpace";
        public const string RemoveWorkSpace = "RemoveWorkSpace";
        public const string ChangeWorkSpaceColor = "ChangeWorkSpaceColor";
        public const string SubmitRegistration = "SubmitRegistration";
        public const string CancelSelfServiceAction = "CancelSelfServiceAction";
        /// <summary>
        /// Reconnect, BackToLogin and CancelConnection are distinct from the earlier Cancel and
        /// Disconnect names. A cancelled connection recorded here does not also appear under
        /// Cancel.
        /// </summary>
        public const string Reconnect = "Reconnect";
        public const string BackToLogin = "BackToLogin";
        public const string OpenHelp = "OpenHelp";
        public const string ChangeRegistration = "ChangeRegistration";
        public const string CancelConnection = "CancelConnection";

        public const string SsoSignIn = "SsoSignIn";
        public const string SsoRetry = "SsoRetry";
        public const string LanguageChange = "LanguageChange";

        //Request retry
        public const string HttpClientWorkerRetry = "HttpClientWorkerRetry";

        // URI Scheme Trigger
        public const string UriTrigger = "UriTrigger";
        /// <summary>
        /// The UriTrigger names all share that prefix in their values. A query on the prefix picks
        /// up the base trigger together with its registration code, username and MFA variants.
        /// </summary>
        public const string UriTriggerRegCode = "UriTriggerRegCode";
        public const string UriTriggerUsername = "UriTriggerUsername";
        public const string UriTriggerMfa = "UriTriggerMfa";

        // Client version mismatch switch prompt
        public const string SwitchDialogShown = "SwitchDialogShown";
        /// <summary>
        /// The switch-prompt names cover the steps from dialog shown through accept or decline,
        /// preference write, target launch and revert. Each step has its own string, so each one is
        /// counted separately.
        /// </summary>
        public const string SwitchUserAccepted = "SwitchUserAccepted";
        public const string SwitchUserDeclined = "SwitchUserDeclined";
        public const string SwitchPreferenceWritten = "SwitchPreferenceWritten";
        public const string SwitchTargetAppLaunchSuccess = "SwitchTargetAppLaunchSuccess";
        public const string SwitchTargetAppLaunchFailed = "SwitchTargetAppLaunchFailed";
        public const string SwitchPreferenceReverted = "SwitchPreferenceReverted";

        // Reverse version mismatch prompt
        public const string ReturnToClassicDialogShown = "ReturnToClassicDialogShown";
        /// <summary>
        /// This group mirrors the switch-prompt names above but adds
        /// ReturnToClassicPreferenceWriteFailed. The reverse prompt can therefore report a failed
        /// preference write, which the switch group has no name for.
        /// </summary>
        public const string ReturnToClassicUserAccepted = "ReturnToClassicUserAccepted";
        public const string ReturnToClassicUserDeclined = "ReturnToClassicUserDeclined";
        public const string ReturnToClassicPreferenceWritten = "ReturnToClassicPreferenceWritten";
        public const string ReturnToClassicPreferenceWriteFailed = "ReturnToClassicPreferenceWriteFailed";
        public const string ReturnToClassicLaunchSuccess = "ReturnToClassicLaunchSuccess";
        public const string ReturnToClassicLaunchFailed = "ReturnToClassicLaunchFailed";
        public const string ReturnToClassicPreferenceReverted = "ReturnToClassicPreferenceReverted";

        // Experience Policy
        public const string ExperiencePolicyResolved = "ExperiencePolicyResolved";

        /// <summary>
        /// The experience-policy names are separate strings for resolution, mismatch prompt, link
        /// click, failed choice write and invalid value. None of them shares text with the switch
        /// or return-to-classic groups.
        /// </summary>
        public const string ExperiencePolicyMismatchPromptShown = "ExperiencePolicyMismatchPromptShown";

        public const string ExperienceLinkClicked = "ExperienceLinkClicked";

        public const string ExperienceUserChoiceWriteFailed = "ExperienceUserChoiceWriteFailed";

        /// <summary>
        /// ExperiencePolicyInvalidValue is the last constant. Any new name added below it should
        /// follow the same pattern of a value equal to the member name, unlike the few older
        /// exceptions above.
        /// </summary>
        public const string ExperiencePolicyInvalidValue = "ExperiencePolicyInvalidValue";
    }

    /// <summary>
    /// The outcome of a given metric
    /// </summary>
    public enum MetricOutcome
    {
        /// <summary>
        /// No member has an explicit value, so Success is 0, Error is 1 and Fault is 2. The same
        /// holds for MetricsLogLevel, where Debug is 0, Info is 1 and Warning is 2. Inserting or
        /// reordering members in either enum renumbers the later ones for any code that stores,
        /// casts or compares the integers.
        /// </summary>
        Success,
        Error,
        /// <summary>
        /// Fault is the last outcome. Adding a member after it keeps the existing numbers stable,
        /// whereas adding one before it would shift Fault's value.
        /// </summary>
        Fault
    }

    /// <summary>
    /// The loglevel of metrics io operation
    /// </summary>
    public enum MetricsLogLevel
    {
        /// <summary>
        /// Low priority and often very detailed
        /// </summary>
        Debug,

        /// <summary>
        /// Informational messages that highlight the progress of a given operation
        /// </summary>
        Info,

        /// <summary>
        /// Used for indicating potential issues, traffic throttling etc.
        /// </summary>
        Warning
    }
}
