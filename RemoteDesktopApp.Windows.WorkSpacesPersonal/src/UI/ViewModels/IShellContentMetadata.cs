using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Implemented by shell content ViewModels so the parent can toggle its
/// visibility flags (hero, Change Workspace row).
/// </summary>
public interface IShellContentMetadata
{
    /// <summary>
    /// Read by the parent shell to toggle its hero area and the Change Workspace row.
    /// </summary>
    bool ShowHero { get; }

    bool ShowChangeWorkspaceRow { get; }
}
