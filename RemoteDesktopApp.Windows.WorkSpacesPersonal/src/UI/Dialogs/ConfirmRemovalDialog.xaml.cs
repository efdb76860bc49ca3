/*
 * Code-behind for a modal confirmation window: the primary button sets DialogResult to true, while
 * Cancel and Escape set it to false, and the title bar drags the window. Setting DialogResult on a
 * window opened with ShowDialog closes it and makes ShowDialog return that value.
 */
using System.Windows;
using System.Windows.Input;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

public partial class ConfirmRemovalDialog : Window
{
    public ConfirmRemovalDialog()
    {
        InitializeComponent();
    }

    private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Don't drag when the close button is the click origin.
        if (e.OriginalSource is System.Windows.FrameworkElement fe &&
            (ReferenceEquals(fe, CloseButton) || CloseButton.IsAncestorOf(fe)))
        {
            return;
        }

        if (e.ChangedButton == MouseButton.Left)
        {
            DragMove();
        }
    }

    private void OnPrimaryClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    /// <summary>
    /// Escape cancels the dialog.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The base handler runs first, so if it already marks the key handled, Escape does not
        // close the dialog.
        base.OnKeyDown(e);

        if (!e.Handled && e.Key == Key.Escape)
        {
            DialogResult = false;
            // Marking the key handled stops it from routing on after the dialog has closed.
            e.Handled = true;
        }
    }
}
