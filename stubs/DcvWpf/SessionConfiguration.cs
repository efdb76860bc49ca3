// Stand-in for the streaming SDK's WPF library (DcvWpf): the session's user-facing settings.
// Only the members the program uses; no rendering, no protocol.
namespace DcvWpf;

public enum RendererType
{
    Default,
}

public enum ScalingMode
{
    Scaling,
    NoScaling,
}

/// <summary>
/// Settings the session reads and the user may change while it runs; the host persists the
/// changed ones through <see cref="IConfigurationPersistenceManager"/>. Pass-through arguments
/// (<c>--Name=value</c>) set the string, bool and number properties by name.
/// </summary>
public sealed class SessionConfiguration
{
    // Kept boxed so that loading this type does not load the WPF assembly that holds Point.
    private object? _preferredLaunchPosition;

    public string RendererType { get; set; } = "";
    public string WindowTitle { get; set; } = "";
    public string ProductDisplayName { get; set; } = "";
    public string ProductIconKey { get; set; } = "";
    /// <summary>"Light", "Dark" or "System".</summary>
    public string Theme { get; set; } = "System";
    public string Locale { get; set; } = "";
    public bool AttachAudioInDevice { get; set; }
    public bool AttachAudioOutDevice { get; set; }
    public string? PreferredWebcamDeviceName { get; set; }
    public bool AttachPreferredWebcamDevice { get; set; }
    public bool Fullscreen { get; set; }
    public bool WindowMaximized { get; set; }
    public string WindowRestoreBounds { get; set; } = "";
    /// <summary>"fullscreen-current", "fullscreen-all" or "fullscreen-selected".</summary>
    public string FullscreenModePreference { get; set; } = "fullscreen-current";
    /// <summary>Monitor device ids joined by ';'.</summary>
    public string SelectedMonitorDeviceIds { get; set; } = "";
    /// <summary>"scaling" or "noscaling".</summary>
    public string ScalingMode { get; set; } = "scaling";
    public bool ShowDisconnectConfirmation { get; set; }
    public bool ShowExitConfirmation { get; set; }
    public bool EnableFullscreenGrip { get; set; }
    public double SavedWindowLeft { get; set; }
    public double SavedWindowTop { get; set; }
    public double SavedWindowWidth { get; set; }
    public double SavedWindowHeight { get; set; }
    public string SavedWindowState { get; set; } = "normal";
    public double SavedVirtualWidth { get; set; }
    public double SavedVirtualHeight { get; set; }

    /// <summary>Screen point the session window opens around; null lets the session choose.</summary>
    public System.Windows.Point? PreferredLaunchPosition
    {
        get => (System.Windows.Point?)_preferredLaunchPosition;
        set => _preferredLaunchPosition = value;
    }
}
