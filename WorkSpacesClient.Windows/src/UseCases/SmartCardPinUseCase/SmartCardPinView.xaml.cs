/*
 * Code-behind that pushes the PIN box's SecureString to the view model on every change.
 */
using System.Windows;
using System.Windows.Controls;

namespace WorkSpacesClient.Windows.UseCases.SmartCardPinUseCase;

public partial class SmartCardPinView : UserControl
{
    public SmartCardPinViewModel ViewModel => DataContext as SmartCardPinViewModel;

    public SmartCardPinView()
    {
        InitializeComponent();
    }

    private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        // Requires DataContext to be a SmartCardPinViewModel, since ViewModel is null otherwise.
        ViewModel.SecurePassword = PinTextBox.SecurePassword;
    }
}
