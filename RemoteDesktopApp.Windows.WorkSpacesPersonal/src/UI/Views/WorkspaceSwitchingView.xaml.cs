using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// Shell content shown while the user switches workspaces.
/// </summary>
public partial class WorkspaceSwitchingView : UserControl
{
    public WorkspaceSwitchingView()
    {
        InitializeComponent();
    }
}
