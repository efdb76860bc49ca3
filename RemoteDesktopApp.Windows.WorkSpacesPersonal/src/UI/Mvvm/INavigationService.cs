using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

/// <summary>
/// Pushes a ViewModel along with optional parameters.
/// </summary>
public interface INavigationService
{
    /// <param name="viewModel">Destination instance (owned by the caller).</param>
    /// <param name="onNavigated">Runs after the new ViewModel is pushed.</param>
    void NavigateTo(NavigationViewModelBase viewModel, Dictionary<string, object> parameters = null, System.Action<NavigationViewModelBase> onNavigated = null);
}
