namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Sent by views (e.g. the Connection Progress cancel flow) to ask the owning
/// router to abort the in-flight connect and start over at the registration
/// (sign-in) screen.
///
/// Distinct from <see cref="RequestReconnectMessage"/>, which re-runs the
/// reconnect pipeline without clearing state.
/// </summary>
public sealed class RequestRestartSignInMessage {
    /// <summary>
    /// Singleton signal without data; receiving it means abandon the current connect attempt.
    /// </summary>
    private RequestRestartSignInMessage() { }
    public static RequestRestartSignInMessage Instance { get; } = new();
}
