namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Sent by views (e.g. the self-service disconnect screen) to ask the owning
/// router to open the Connection Settings panel.
/// </summary>
public sealed class RequestOpenConnectionSettingsMessage {
    /// <summary>
    /// A single shared instance; the message carries no data, only its type matters.
    /// </summary>
    private RequestOpenConnectionSettingsMessage() { }
    public static RequestOpenConnectionSettingsMessage Instance { get; } = new();
}
