namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Broadcast (via <see cref="IUIBroadcastService"/>) when a new instance of the
/// launcher is started while one is already running. The existing launcher
/// responds by raising and activating its DCV session window.
/// </summary>
public record BringWindowToFrontMessage;
