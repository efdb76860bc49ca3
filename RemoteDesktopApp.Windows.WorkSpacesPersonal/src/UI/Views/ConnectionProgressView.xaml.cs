using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// Interaction logic for ConnectionProgressView.xaml
/// </summary>
public partial class ConnectionProgressView : UserControl
{
    public ConnectionProgressView()
    {
        // Only loads the XAML. The pulse scale transform is named there.
        InitializeComponent();
    }
}
