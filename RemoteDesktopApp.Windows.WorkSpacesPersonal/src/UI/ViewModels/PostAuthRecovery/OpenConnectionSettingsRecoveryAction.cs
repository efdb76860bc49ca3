/*
 * Runs the user's open-connection-settings recovery choice: Execute logs the choice, then sends
 * the shared RequestOpenConnectionSettingsMessage instance through the messenger, so whichever
 * recipient is registered for that message handles it.
 */
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Execute <see cref="PostAuthRecoveryKind.OpenConnectionSettings"/>. Only
/// sends <see cref="RequestOpenConnectionSettingsMessage"/>.
/// </summary>
internal sealed class OpenConnectionSettingsRecoveryAction : IPostAuthRecoveryAction
{
    private readonly IMessenger _messenger;
    private readonly ILogger _logger;

    public OpenConnectionSettingsRecoveryAction(IMessenger messenger, ILogger logger)
    {
        _messenger = messenger;
        _logger = logger;
    }

    public PostAuthRecoveryKind Kind => PostAuthRecoveryKind.OpenConnectionSettings;

    /// <summary>
    /// Reports false, unlike the back-to-sign-in and return-to-classic actions, which both report
    /// true.
    /// </summary>
    public bool NavigatesAway => false;

    public void Execute()
    {
        _logger.Info("[PostAuthError] User chose Open connection settings");
        _messenger.Send(RequestOpenConnectionSettingsMessage.Instance);
    }
}
