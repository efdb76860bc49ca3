using System.Windows;
using System.Windows.Media;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

/// <summary>
/// One-button informational / two-button confirmation dialog for the
/// return-to-classic prompts (user-initiated and admin-mandated).
/// </summary>
public partial class ReturnToClassicDialog : Window
{
    /// <summary>
    /// Which button closed the dialog. Primary is the "do the action" button;
    /// Secondary is the alternative path.
    /// </summary>
    public ReturnToClassicDialogResult Result { get; private set; } = ReturnToClassicDialogResult.Closed;

    /// <summary>
    /// A Configure method is called before showing; without one the buttons have no content and the
    /// icon is empty.
    /// </summary>
    public ReturnToClassicDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Configure the dialog for a user-initiated return.
    /// </summary>
    public void ConfigureUserInitiated(string title, string message, string switchText, string stayText)
    {
        TitleText.Text = title;
        MessageText.Text = message;
        PrimaryButton.Content = switchText;
        SecondaryButton.Content = stayText;
        // Set visible explicitly so a dialog reused after ConfigureError gets its second button
        // back.
        SecondaryButton.Visibility = Visibility.Visible;
        // Automation ids let UI tests tell the user-initiated prompt from the admin-mandated one,
        // whose buttons differ.
        global::System.Windows.Automation.AutomationProperties.SetAutomationId(PrimaryButton, "ReturnToClassicConfirmProceedButton");
        global::System.Windows.Automation.AutomationProperties.SetAutomationId(SecondaryButton, "ReturnToClassicConfirmCancelButton");
        ApplyInfoIcon();
    }

    /// <summary>
    /// Configure the dialog for an admin-mandated switch; the secondary button
    /// offers changing the registration code.
    /// </summary>
    public void ConfigureAdminMandated(string title, string message, string switchText, string changeRegCodeText)
    {
        TitleText.Text = title;
        MessageText.Text = message;
        PrimaryButton.Content = switchText;
        SecondaryButton.Content = changeRegCodeText;
        SecondaryButton.Visibility = Visibility.Visible;
        global::System.Windows.Automation.AutomationProperties.SetAutomationId(PrimaryButton, "ReturnToClassicPolicySwitchButton");
        global::System.Windows.Automation.AutomationProperties.SetAutomationId(SecondaryButton, "ReturnToClassicPolicyChangeRegcodeButton");
        ApplyInfoIcon();
    }

    /// <summary>
    /// Single-OK error dialog.
    /// </summary>
    public void ConfigureError(string title, string message, string okText)
    {
        TitleText.Text = title;
        MessageText.Text = message;
        PrimaryButton.Content = okText;
        // IsCancel lets Escape trigger the OK button, so Escape still goes through OnPrimaryClick
        // and reports Primary.
        PrimaryButton.IsCancel = true;
        SecondaryButton.Visibility = Visibility.Collapsed;
        ApplyErrorIcon();
    }

    private void ApplyInfoIcon()
    {
        // Informational "i" icon, tinted with Brand.Accent.
        KindIcon.Data = Geometry.Parse(
            "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z");
        // TryFindResource returns null when the theme lacks the key; the icon then keeps its
        // default fill instead of throwing.
        if (TryFindResource("Brand.Accent") is Brush accentBrush)
        {
            KindIcon.Fill = accentBrush;
        }
    }

    private void ApplyErrorIcon()
    {
        KindIcon.Data = Geometry.Parse(
            "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z");
        if (TryFindResource("Brand.Status.Error") is Brush errorBrush)
        {
            KindIcon.Fill = errorBrush;
        }
    }

    private void TitleBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A double click on the title bar does not drag, since the window cannot be maximized
        // anyway.
        if (e.ClickCount == 1)
        {
            DragMove();
        }
    }

    private void OnPrimaryClick(object sender, RoutedEventArgs e)
    {
        // Result is set before DialogResult because setting DialogResult closes the window and
        // ShowDialog returns.
        Result = ReturnToClassicDialogResult.Primary;
        DialogResult = true;
        Close();
    }

    private void OnSecondaryClick(object sender, RoutedEventArgs e)
    {
        Result = ReturnToClassicDialogResult.Secondary;
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// Close is a separate outcome so callers can tell dismissal from the Secondary alternative.
    /// </summary>
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        Result = ReturnToClassicDialogResult.Closed;
        DialogResult = false;
        Close();
    }
}

/// <summary>
/// The numbers are fixed; Closed is zero so a default value means no button was chosen.
/// </summary>
public enum ReturnToClassicDialogResult
{
    /// <summary>Window closed without a primary or secondary button click.</summary>
    Closed = 0,
    /// <summary>Primary button.</summary>
    Primary = 1,
    /// <summary>Secondary button.</summary>
    Secondary = 2
}
