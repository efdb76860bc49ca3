/*
 * Common base for view models, adding nothing beyond ObservableObject's property-change
 * notification.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

using CommunityToolkit.Mvvm.ComponentModel;

public abstract class ViewModelBase : ObservableObject {
}
