/*
 * Mutable bag of user settings with a default for every property: saved registration codes,
 * network and proxy choices, logging, display and window layout, devices, theme and confirmation
 * prompts. It holds no logic; reading and writing it happens elsewhere.
 */
using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    public class SettingsModel
    {
        /// <summary>
        /// Null until a value is assigned; nothing in this class sets it.
        /// </summary>
        public int? Version { get; set; } = null;
        /// <summary>
        /// Each entry carries its own remember-me, log-level and diagnostic-upload settings,
        /// separate from the global LogLevel and AutoLogUpload below.
        /// </summary>
        public List<SavedRegistrationCode> SavedRegistrationCodes { get; set; } = new();
        public string? DefaultWorkSpaceCode { get; set; } = null;
        public bool SaveRegistrationList { get; set; } = true;
        public bool UseDualStackIPv6 { get; set; } = false;
        public bool UseTcpOnly { get; set; } = false;
        public bool UseProxyForTcp { get; set; } = false;
        public ProxyMode ProxyMode { get; set; } = ProxyMode.OperatingSystem;
        /// <summary>
        /// Proxy address and port are kept as strings, both starting empty, and the default
        /// ProxyMode is OperatingSystem.
        /// </summary>
        public string ?CustomProxyAddress { get; set; } = "";
        public string? CustomProxyPort { get; set; } = "";
        public bool AutoLogUpload { get; set; } = true;
        /// <summary>
        /// Global log level, defaulting to 2; each saved registration code also has its own
        /// LogLevelSetting.
        /// </summary>
        public int LogLevel { get; set; } = 2;
        public FullscreenMode FullscreenMode { get; set; }
        public bool Fullscreen { get; set; }
        public bool WindowMaximized { get; set; } = false;
        public bool EnableHighDpi { get; set; }
        public bool AttachAudioInDevice { get; set; } = false;
        /// <summary>
        /// The default "en-US" matches the first entry of SupportedLanguages.All.
        /// </summary>
        public string Locale { get; set; } = "en-US";
        public bool ThirdPartyNoticeAccepted { get; set; } = false;
        public string? PreferredWebcamDeviceName { get; set; } = null;
        public bool AttachPreferredWebcamDevice { get; set; } = false;
        // Persisted window position/size so the client reopens where the user left it.
        // Null when the window has never been positioned/sized (first run or uninitialized).
        public double? SavedWindowLeft { get; set; } = null;
        public double? SavedWindowTop { get; set; } = null;
        public double? SavedWindowWidth { get; set; } = null;
        public double? SavedWindowHeight { get; set; } = null;
        public string? SavedWindowState { get; set; } = null;
        public double? SavedVirtualWidth { get; set; } = null;
        public double? SavedVirtualHeight { get; set; } = null;
        /// <summary>
        /// Unlike the nullable window fields above, this is a string that starts empty rather than
        /// null.
        /// </summary>
        public string WindowRestoreBounds { get; set; } = "";
        /// <summary>
        /// Starts as an empty list, so it is never null on a new instance.
        /// </summary>
        public List<string> SelectedMonitorDeviceIds { get; set; } = new();
        public string Theme { get; set; } = "System";
        public string LastProductVersion { get; set; } = "";
        public bool ToolbarPinned { get; set; } = true;
        public bool ShowDisconnectConfirmation { get; set; } = true;
        public bool ShowExitConfirmation { get; set; } = true;
        public bool AttachAudioOutDevice { get; set; } = true;
    }
}
