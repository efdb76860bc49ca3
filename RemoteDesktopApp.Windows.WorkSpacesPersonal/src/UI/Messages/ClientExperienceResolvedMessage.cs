namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;

/// <summary>
/// Broadcast by the launcher once per launch after the multi-source client-experience
/// policy resolution has settled. The shell VM is constructed synchronously when the
/// router navigates to it (which happens BEFORE policy resolution finishes), so any
/// wiring that reads experience must subscribe to this message rather than reading
/// <c>ClientExperienceContext.Current</c> at construction time.
/// </summary>
public sealed class ClientExperienceResolvedMessage {
    /// <summary>
    /// The result is stored as given, with no null check.
    /// </summary>
    public ClientExperienceResolvedMessage(ExperienceResolutionResult result) {
        this.Result = result;
    }

    /// <summary>
    /// Subscribers arriving after the broadcast miss it, so they must subscribe before resolution
    /// settles.
    /// </summary>
    public ExperienceResolutionResult Result { get; }
}
