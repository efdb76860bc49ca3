using System.Collections.Generic;
using System.Linq;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;

/// <summary>
/// Maps a <see cref="PostAuthRecoveryKind"/> to the matching
/// <see cref="IPostAuthRecoveryAction"/>; the last registration per kind wins.
/// Unmapped kinds resolve to a <see cref="PostAuthRecoveryKind.None"/> action
/// (an internal <see cref="NoOpRecoveryAction"/> unless one is registered)
/// so callers can dispatch unconditionally.
/// </summary>
internal sealed class PostAuthRecoveryActionResolver : IPostAuthRecoveryActionResolver
{
    private readonly IReadOnlyDictionary<PostAuthRecoveryKind, IPostAuthRecoveryAction> _byKind;
    private readonly IPostAuthRecoveryAction _noOp;

    public PostAuthRecoveryActionResolver(IEnumerable<IPostAuthRecoveryAction> actions)
    {
        // Grouping keeps registration order inside each kind, so Last() picks the most recently
        // registered action. Duplicate kinds therefore never make ToDictionary throw.
        _byKind = actions.GroupBy(a => a.Kind)
                         .ToDictionary(g => g.Key, g => g.Last());
        _byKind.TryGetValue(PostAuthRecoveryKind.None, out var registeredNoOp);
        // A registered None action replaces the built-in no-op, so unmapped kinds and explicit
        // None both resolve to the same action.
        _noOp = registeredNoOp ?? new NoOpRecoveryAction();
    }

    public IPostAuthRecoveryAction Resolve(PostAuthRecoveryKind kind)
    {
        // Never returns null: anything missing from the map gets the no-op action.
        return _byKind.TryGetValue(kind, out var action) ? action : _noOp;
    }
}

/// <summary>
/// Internal default for <see cref="PostAuthRecoveryKind.None"/>. Lets
/// callers dispatch unconditionally without a null check. A <c>None</c>
/// registration in <see cref="PostAuthRecoveryActionResolver"/>'s input
/// overrides this default.
/// </summary>
internal sealed class NoOpRecoveryAction : IPostAuthRecoveryAction
{
    public PostAuthRecoveryKind Kind => PostAuthRecoveryKind.None;

    /// <summary>
    /// Reports false so the caller keeps the error page up after this action runs.
    /// </summary>
    public bool NavigatesAway => false;

    public void Execute()
    {
    }
}
