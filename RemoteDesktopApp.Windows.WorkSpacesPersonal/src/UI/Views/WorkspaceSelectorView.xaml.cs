using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// The workspace selector overlay of the shell: the saved registrations with their add, rename,
/// remove, default and colour actions.
/// </summary>
public partial class WorkspaceSelectorView : UserControl
{
    public WorkspaceSelectorView()
    {
        InitializeComponent();
    }
}
