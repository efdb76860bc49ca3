/*
 * Code-behind for the session-ended view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SessionEndedUseCase;

public partial class SessionEndedView : UserControl
{
    public SessionEndedView()
    {
        InitializeComponent();
    }
}
