namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Message sent when connection status changes.
/// </summary>
public sealed class ConnectionStatusMessage : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<string> {
    /// <summary>
    /// Carries a status key rather than display text, for lookup through localization.
    /// </summary>
    public ConnectionStatusMessage(string statusKey) : base(statusKey) { }
}
