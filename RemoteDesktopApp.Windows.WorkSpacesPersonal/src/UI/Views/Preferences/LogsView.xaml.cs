/*
 * Code-behind for a preferences UserControl; its constructor only loads the XAML markup, and the
 * class adds no event handlers or state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    /// <summary>
    /// LogsView is a UserControl.
    /// </summary>
    public partial class LogsView : UserControl
    {
        public LogsView()
        {
            InitializeComponent();
        }
    }
}
