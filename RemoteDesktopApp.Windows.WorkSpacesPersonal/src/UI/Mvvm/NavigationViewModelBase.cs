/*
 * Supplies no-op async hooks that NavigationService awaits: OnNavigatedFrom on the outgoing view
 * model, then OnNavigatedTo on the incoming one.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

using System.Collections.Generic;
using System.Threading.Tasks;

public abstract class NavigationViewModelBase : ViewModelBase {
    public virtual Task OnNavigatedTo(Dictionary<string, object> parameters) {
        return Task.CompletedTask;
    }

    public virtual Task OnNavigatedFrom() {
        return Task.CompletedTask;
    }
}
