namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Discriminator for the recovery action surfaced after a post-auth error.
/// </summary>
public enum PostAuthRecoveryKind
{
    /// <summary>No actionable recovery.</summary>
    None,

    /// <summary>Back to the sign-in / registration code page.</summary>
    BackToSignIn,

    /// <summary>Restart the selected workspace.</summary>
    RestartWorkspace,

    /// <summary>Return to the classic client.</summary>
    ReturnToClassic,

    /// <summary>
    /// Opens the connection settings.
    /// </summary>
    OpenConnectionSettings,
}
