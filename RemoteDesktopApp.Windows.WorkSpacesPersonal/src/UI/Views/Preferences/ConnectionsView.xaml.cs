/*
 * Code-behind for a preferences UserControl; its constructor only loads the content defined in the
 * XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    /// <summary>
    /// ConnectionsView is a UserControl.
    /// </summary>
    public partial class ConnectionsView : UserControl
    {
        public ConnectionsView()
        {
            InitializeComponent();
        }
    }
}
