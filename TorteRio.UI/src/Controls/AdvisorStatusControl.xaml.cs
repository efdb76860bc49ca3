using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls
{
    public partial class AdvisorStatusControl : UserControl
    {
        /// <summary>
        /// Has no code-behind logic; the status summary is defined entirely in XAML.
        /// </summary>
        public AdvisorStatusControl()
        {
            InitializeComponent();
        }
    }
}
