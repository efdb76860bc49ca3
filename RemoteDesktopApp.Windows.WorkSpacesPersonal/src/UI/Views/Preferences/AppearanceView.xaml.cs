using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    /// <summary>
    /// AppearanceView is a UserControl.
    /// </summary>
    public partial class AppearanceView : UserControl
    {
        public AppearanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every open because the template's popup parts are only reachable once the
        /// template has been applied.
        /// </summary>
        private void LanguageSelector_DropDownOpened(object sender, System.EventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.Template != null)
            {
                // In WPF ControlTemplates, the Popup part is found by name "Popup" or "PART_Popup"
                var actualPopup = comboBox.Template.FindName("Popup", comboBox) as Popup
                    ?? comboBox.Template.FindName("PART_Popup", comboBox) as Popup;
                // If neither part name is found or the popup child is not a FrameworkElement, the
                // drop-down is left uncapped.
                if (actualPopup?.Child is FrameworkElement popupContent)
                {
                    // Cap the popup content at the ComboBox's MaxDropDownHeight property
                    // MaxDropDownHeight is a DependencyProperty so we can always read it
                    popupContent.MaxHeight = comboBox.MaxDropDownHeight;
                }
            }
        }
    }
}
