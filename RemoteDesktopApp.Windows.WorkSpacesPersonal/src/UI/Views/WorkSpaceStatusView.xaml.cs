using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// Shows a <see cref="ViewModels.WorkSpaceStatusViewModel"/> while the workspace is polled back to
/// available after a self-service action.
/// </summary>
public partial class WorkSpaceStatusView : UserControl
{
    public WorkSpaceStatusView()
    {
        InitializeComponent();
    }
}
