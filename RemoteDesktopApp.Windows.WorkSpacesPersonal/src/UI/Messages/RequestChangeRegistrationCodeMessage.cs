namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Sent by views (e.g. the self-service disconnect screen) to ask the owning
/// router to clear registration state and return to the registration screen
/// so the user can enter a new registration code.
/// </summary>
public sealed class RequestChangeRegistrationCodeMessage {
    /// <summary>
    /// The private constructor and shared Instance make this a payload-free signal; compare by
    /// type, not contents.
    /// </summary>
    private RequestChangeRegistrationCodeMessage() { }
    public static RequestChangeRegistrationCodeMessage Instance { get; } = new();
}
