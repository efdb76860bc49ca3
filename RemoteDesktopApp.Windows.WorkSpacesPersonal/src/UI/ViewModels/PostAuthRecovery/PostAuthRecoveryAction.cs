using System.Linq;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Execute <see cref="PostAuthRecoveryKind.BackToSignIn"/>: send
/// <see cref="RequestRestartSignInMessage"/> so the user lands on a fresh
/// sign-in flow.
/// </summary>
internal sealed class BackToSignInRecoveryAction : IPostAuthRecoveryAction
{
    private readonly IMessenger _messenger;
    private readonly ILogger _logger;

    public BackToSignInRecoveryAction(IMessenger messenger, ILogger logger)
    {
        _messenger = messenger;
        _logger = logger;
    }

    public PostAuthRecoveryKind Kind => PostAuthRecoveryKind.BackToSignIn;

    public bool NavigatesAway => true;

    public void Execute()
    {
        _logger.Info("[PostAuthError] User chose Back to sign in");
        // The shared Instance is sent, so receivers must not rely on getting a distinct message
        // object each time.
        _messenger.Send(RequestRestartSignInMessage.Instance);
    }
}

/// <summary>
/// Execute <see cref="PostAuthRecoveryKind.ReturnToClassic"/>: flip the
/// persisted launcher preference to classic, then send
/// <see cref="RequestReturnToClassicMessage"/>. On any failure, roll back to
/// new UI and send <see cref="RequestRestartSignInMessage"/>.
/// </summary>
internal sealed class ReturnToClassicRecoveryAction : IPostAuthRecoveryAction
{
    private readonly IMessenger _messenger;
    private readonly ILauncherPreferenceService _launcherPreferenceService;
    private readonly ILogger _logger;

    public ReturnToClassicRecoveryAction(
        IMessenger messenger,
        ILauncherPreferenceService launcherPreferenceService,
        ILogger logger)
    {
        _messenger = messenger;
        _launcherPreferenceService = launcherPreferenceService;
        _logger = logger;
    }

    public PostAuthRecoveryKind Kind => PostAuthRecoveryKind.ReturnToClassic;

    public bool NavigatesAway => true;

    public void Execute()
    {
        _logger.Info("[PostAuthError] User chose Return to classic from error page");
        try
        {
            // Only run the switch path if the flip succeeded: never emit
            // RequestReturnToClassicMessage against a store that still says new-UI.
            _launcherPreferenceService.SetUseNewUI(false);
            _messenger.Send(new RequestReturnToClassicMessage());
        }
        catch (System.Exception e)
        {
            _logger.Error("[PostAuthError] Return-to-classic from error page failed: {Error}", e.Message);
            // This rollback runs outside any try, so a second failure here propagates to the
            // caller.
            _launcherPreferenceService.SetUseNewUI(true);
            // After a failed switch the user goes back to sign-in on the new UI instead of being
            // left on the error page.
            _messenger.Send(RequestRestartSignInMessage.Instance);
        }
    }
}

/// <summary>
/// Execute <see cref="PostAuthRecoveryKind.RestartWorkspace"/>. Only logs a
/// warning; no message is sent.
/// </summary>
internal sealed class RestartWorkspaceRecoveryAction : IPostAuthRecoveryAction
{
    private readonly ILogger _logger;

    public RestartWorkspaceRecoveryAction(ILogger logger)
    {
        _logger = logger;
    }

    public PostAuthRecoveryKind Kind => PostAuthRecoveryKind.RestartWorkspace;

    /// <summary>
    /// Reports false because Execute only logs, so the error page must stay visible.
    /// </summary>
    public bool NavigatesAway => false;

    public void Execute()
    {
        _logger.Warning("[PostAuthError] RestartWorkspace requested but not yet wired");
    }
}
