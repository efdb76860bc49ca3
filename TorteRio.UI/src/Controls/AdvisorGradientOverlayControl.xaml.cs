/*
 * Defines a user control whose code does nothing beyond loading its component layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorGradientOverlayControl : UserControl
    {
        public AdvisorGradientOverlayControl()
        {
            InitializeComponent();
        }
    }
}
