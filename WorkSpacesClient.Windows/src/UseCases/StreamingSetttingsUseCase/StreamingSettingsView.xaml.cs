/*
 * Code-behind for the streaming settings view; only loads its XAML.
 */
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.StreamingSetttingsUseCase;

public partial class StreamingSettingsView : UserControl
{
    public StreamingSettingsView()
    {
        InitializeComponent();
    }
}
