/*
 * Code-behind for the add-workspace control that, after loading its markup, has the view model
 * validate the registration code each time that input loses focus.
 */
using System.Windows.Controls;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// Interaction logic for AddWorkspaceView.xaml
/// </summary>
public partial class AddWorkspaceView : UserControl
{
    public AddWorkspaceView()
    {
        InitializeComponent();

        // DataContext is read when focus leaves, not here, so a view model assigned later is still
        // used; any other DataContext is ignored.
        RegistrationCodeInput.LostFocus += (_, _) =>
        {
            if (DataContext is AddWorkspaceViewModel vm)
            {
                vm.ValidateRegistrationCodeOnBlur();
            }
        };
    }
}
