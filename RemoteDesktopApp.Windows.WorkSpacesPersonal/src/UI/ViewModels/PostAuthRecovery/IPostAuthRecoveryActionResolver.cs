namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Resolves a <see cref="PostAuthRecoveryKind"/> value to its concrete
/// <see cref="IPostAuthRecoveryAction"/>.
/// </summary>
public interface IPostAuthRecoveryActionResolver
{
    /// <summary>
    /// Return the action for the given kind.
    /// </summary>
    IPostAuthRecoveryAction Resolve(PostAuthRecoveryKind kind);
}
