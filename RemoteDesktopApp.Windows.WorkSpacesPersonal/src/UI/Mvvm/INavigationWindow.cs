/*
 * Window host for navigation: one main content view, an optional side panel with a close callback,
 * and the WPF Dispatcher that runs calls on the window's UI thread.
 */
using System.Windows.Controls;
using System.Windows.Threading;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

public interface INavigationWindow
{
    void NavigateTo(UserControl view);
    UserControl CurrentContent { get; }
    void ShowSidePanel(UserControl view, System.Action onClosed = null);
    void HideSidePanel();
    bool IsSidePanelOpen { get; }
    Dispatcher Dispatcher { get; }
}
