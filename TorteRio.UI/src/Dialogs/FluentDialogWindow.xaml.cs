/*
 * Shows a modal WPF window with a title, a message, an icon picked by dialog kind and up to three
 * buttons, then records which button closed it. Configure must run after construction and before
 * ShowDialog. Each click handler stores an Outcome, sets DialogResult and closes the window.
 * Outcome keeps its default value if the window closes without a button click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorteRio.UI.Dialogs;

public partial class FluentDialogWindow : Window
{
    public DialogOutcome Outcome { get; private set; }

    public FluentDialogWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Secondary and Cancel become visible only when their label is non-empty; a null or empty
    /// label leaves their XAML visibility unchanged. Destructive switches the primary button to the
    /// destructive brand style.
    /// </summary>
    public void Configure(string title, string message, DialogKind kind = DialogKind.Info,
        string primaryText = "", string? secondaryText = null, string? cancelText = null)
    {
        Title = title;
        TitleText.Text = title;
        MessageText.Text = message;
        PrimaryButton.Content = primaryText;

        // Set primary button style from brand resources
        PrimaryButton.Style = kind == DialogKind.Destructive
            ? (Style)FindResource("Brand.Button.Destructive")
            : (Style)FindResource("Brand.Button.Primary");

        // Show optional buttons
        if (!string.IsNullOrEmpty(secondaryText))
        {
            SecondaryButton.Content = secondaryText;
            SecondaryButton.Visibility = Visibility.Visible;
        }

        if (!string.IsNullOrEmpty(cancelText))
        {
            CancelButton.Content = cancelText;
            CancelButton.Visibility = Visibility.Visible;
        }

        // Set icon based on kind
        ApplyKindIcon(kind);
    }

    private void ApplyKindIcon(DialogKind kind)
    {
        // Destructive shares Error's icon and fill; any other unlisted kind falls back to the info
        // icon and the accent brush.
        var (iconKey, fillKey) = kind switch
        {
            DialogKind.Warning => ("Icon.Warning", "Brand.Status.Warning"),
            DialogKind.Error => ("Icon.Error", "Brand.Status.Error"),
            DialogKind.Destructive => ("Icon.Error", "Brand.Status.Error"),
            DialogKind.Success => ("Icon.Check", "Brand.Status.Success"),
            _ => ("Icon.Info", "Brand.Accent"),
        };

        // A missing or wrongly typed resource leaves the icon's XAML Data or Fill as it was.
        if (TryFindResource(iconKey) is Geometry geometry)
        {
            KindIcon.Data = geometry;
        }

        if (TryFindResource(fillKey) is Brush brush)
        {
            KindIcon.Fill = brush;
        }
    }

    private void OnPrimaryClick(object sender, RoutedEventArgs e)
    {
        Outcome = DialogOutcome.Primary;
        // Only Primary reports true, so callers that read just DialogResult treat Secondary and
        // Cancel alike.
        DialogResult = true;
        Close();
    }

    private void OnSecondaryClick(object sender, RoutedEventArgs e)
    {
        Outcome = DialogOutcome.Secondary;
        DialogResult = false;
        Close();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
        Outcome = DialogOutcome.Cancel;
        DialogResult = false;
        Close();
    }
}
