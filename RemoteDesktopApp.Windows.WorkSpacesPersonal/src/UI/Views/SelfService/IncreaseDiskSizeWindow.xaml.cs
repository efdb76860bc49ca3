/*
 * Dialog for the disk-size increase, where the view model does the work. Its primary click awaits
 * ConfirmAsync, writes the success flag and message back to the view model, and on success closes
 * with true after 2.5 seconds. Cancel closes with false. CloseDialog tries DialogResult first and
 * falls back to Close when the window was not opened with ShowDialog.
 */
using System;
using System.Windows;
using TorteRio.UI;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.SelfService
{
    /// <summary>
    /// Interaction logic for IncreaseDiskSizeWindow.xaml
    /// </summary>
    public partial class IncreaseDiskSizeWindow : Window
    {
        public IncreaseDiskSizeWindow()
        {
            this.InitializeComponent();
            ThemeManager.ApplyToElement(this, ThemeManager.CurrentTheme);

            // Configure native window chrome after ThemeManager sets colors.
            NativeWindowHelper.Configure(this, theme: ThemeManager.CurrentTheme);
        }

        private async void OnPrimaryClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored unless the DataContext is an IncreaseDiskSizeViewModel whose
            // CanConfirm is true.
            if (this.DataContext is not IncreaseDiskSizeViewModel viewModel || !viewModel.CanConfirm)
            {
                return;
            }

            try
            {
                var (success, message) = await viewModel.ConfirmAsync();
                viewModel.IsResultSuccess = success;
                viewModel.ResultMessage = message;

                if (success)
                {
                    // Auto-close after showing result feedback briefly
                    await System.Threading.Tasks.Task.Delay(2500);
                    // Reached only on success, after the result has been visible for 2.5 seconds;
                    // failures keep the dialog open.
                    CloseDialog(true);
                }
            }
            catch (Exception ex)
            {
                // A thrown exception becomes a failed result showing its message, so the dialog
                // stays open.
                viewModel.IsResultSuccess = false;
                viewModel.ResultMessage = ex.Message;
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            CloseDialog(false);
        }

        private void CloseDialog(bool result)
        {
            try
            {
                // Closes the window only if it was shown with ShowDialog; otherwise WPF throws
                // InvalidOperationException, and the catch closes it directly.
                this.DialogResult = result;
            }
            catch (InvalidOperationException)
            {
                Close();
            }
        }
    }
}
