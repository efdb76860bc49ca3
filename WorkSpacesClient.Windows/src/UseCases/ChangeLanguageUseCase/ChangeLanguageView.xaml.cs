/*
 * Code-behind for a WPF user control; the constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
namespace WorkSpacesClient.Windows.UseCases.ChangeLanguageUseCase
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ChangeLanguageView.xaml
    /// </summary>
    public partial class ChangeLanguageView : UserControl
    {
        public ChangeLanguageView()
        {
            this.InitializeComponent();
        }
    }
}
