namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Broadcast (via <see cref="IUIBroadcastService"/>) when the user requests to
/// switch the session back to the classic experience.
/// </summary>
public sealed class RequestReturnToClassicMessage {
}
