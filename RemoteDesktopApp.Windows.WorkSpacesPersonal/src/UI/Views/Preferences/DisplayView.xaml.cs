/*
 * Code-behind for a preferences UserControl whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    public partial class DisplayView : UserControl
    {
        public DisplayView()
        {
            InitializeComponent();
        }
    }
}
