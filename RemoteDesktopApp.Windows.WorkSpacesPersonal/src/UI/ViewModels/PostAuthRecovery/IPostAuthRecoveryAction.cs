using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Strategy interface for a single post-auth recovery action.
/// </summary>
public interface IPostAuthRecoveryAction
{
    /// <summary>Kind identifier.</summary>
    PostAuthRecoveryKind Kind { get; }

    /// <summary>
    /// True when <see cref="Execute"/> navigates the user away from the page.
    /// </summary>
    bool NavigatesAway { get; }

    /// <summary>Perform the recovery action.</summary>
    void Execute();
}
