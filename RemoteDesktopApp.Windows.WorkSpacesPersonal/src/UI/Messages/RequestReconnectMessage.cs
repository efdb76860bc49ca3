namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Sent by views (e.g. the self-service disconnect screen) to ask the owning
/// router to re-run the normal reconnect pipeline without clearing registration
/// state. Distinct from <see cref="RequestChangeRegistrationCodeMessage"/>,
/// which clears state and returns to the registration screen.
/// </summary>
public sealed class RequestReconnectMessage {
    /// <summary>
    /// Singleton signal without data; handlers react to the type alone.
    /// </summary>
    private RequestReconnectMessage() { }
    public static RequestReconnectMessage Instance { get; } = new();
}
