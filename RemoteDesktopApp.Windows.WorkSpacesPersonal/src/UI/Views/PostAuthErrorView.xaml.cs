/*
 * Code-behind for a view that only loads its XAML.
 */
using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

public partial class PostAuthErrorView : UserControl
{
    public PostAuthErrorView()
    {
        InitializeComponent();
    }
}
