/*
 * Code-behind for a shell view that only loads its XAML.
 */
using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

public partial class PostRegistrationShellView : UserControl
{
    public PostRegistrationShellView()
    {
        InitializeComponent();
    }
}
