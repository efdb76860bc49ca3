namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Message sent when registration is completed.
/// </summary>
public sealed class RegistrationCompletedMessage : CommunityToolkit.Mvvm.Messaging.Messages.ValueChangedMessage<string> {
    /// <summary>
    /// The value is the registration code that was completed.
    /// </summary>
    public RegistrationCompletedMessage(string registrationCode) : base(registrationCode) { }
}
