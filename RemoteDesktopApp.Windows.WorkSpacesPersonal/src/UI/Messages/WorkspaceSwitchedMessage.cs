namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

using CommunityToolkit.Mvvm.Messaging.Messages;

/// <summary>
/// Fired when the toolbar switch button transitions the router onto the
/// workspace-switching screen. Value is the new registration code the user
/// typed into the toolbar's switch flyout. Subscribers treat this as the
/// signal that the new registration code is ready to authorize against.
/// </summary>
public class WorkspaceSwitchedMessage : ValueChangedMessage<string> {
    /// <summary>
    /// Carries the new registration code, not the one in use before the switch.
    /// </summary>
    public WorkspaceSwitchedMessage(string registrationCode) : base(registrationCode) { }
}
