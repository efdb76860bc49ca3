namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Broadcasts a self-service disconnect action (log off, reboot, sign out) to
/// active WorkSpace chrome surfaces, so each toolbar can render the matching
/// automatic-status overlay.
/// </summary>
public sealed class SelfServiceDisconnectMessage : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<SelfServiceDisconnectInfo?> {
    /// <summary>
    /// The value may be null, so subscribers must handle a message that carries no action details.
    /// </summary>
    public SelfServiceDisconnectMessage(SelfServiceDisconnectInfo? value) : base(value) { }
}
