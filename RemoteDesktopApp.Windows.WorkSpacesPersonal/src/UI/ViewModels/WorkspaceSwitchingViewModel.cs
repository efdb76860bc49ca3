using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Shell content ViewModel displayed while the user is switching workspaces.
/// </summary>
public class WorkspaceSwitchingViewModel : NavigationViewModelBase, IShellContentMetadata
{
    /// <summary>Shows the hero banner.</summary>
    public bool ShowHero => true;

    /// <summary>Shows the change-workspace row.</summary>
    public bool ShowChangeWorkspaceRow => true;

    /// <summary>
    /// Navigation needs no setup; the view only shows the fixed metadata above.
    /// </summary>
    public override Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Nothing to release when leaving, because this screen holds no state.
    /// </summary>
    public override Task OnNavigatedFrom()
    {
        return Task.CompletedTask;
    }
}
