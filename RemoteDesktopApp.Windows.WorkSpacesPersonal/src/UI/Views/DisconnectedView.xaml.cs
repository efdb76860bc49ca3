using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// Interaction logic for DisconnectedView.xaml
/// </summary>
public partial class DisconnectedView : UserControl
{
    public DisconnectedView()
    {
        // Only loads the XAML, which defines an empty grid.
        InitializeComponent();
    }
}
