using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// Content of the main window's health-check flyout: one row per check and the summary.
/// </summary>
public partial class HealthCheckFlyoutView : UserControl
{
    public HealthCheckFlyoutView()
    {
        InitializeComponent();
    }
}
