/*
 * Puts keyboard focus in the registration code box once the view loads. Whenever the box loses
 * focus, it asks a RegistrationViewModel DataContext to validate the code; any other DataContext
 * skips validation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

public partial class RegistrationView : UserControl
{
    public RegistrationView()
    {
        InitializeComponent();

        Loaded += (_, _) =>
        {
            RegistrationCodeInput.Focus();
            Keyboard.Focus(RegistrationCodeInput);
        };

        // Wire up blur validation for the registration code textbox
        RegistrationCodeInput.LostFocus += (_, _) =>
        {
            if (DataContext is RegistrationViewModel vm)
                vm.ValidateRegistrationCodeOnBlur();
        };
    }
}
