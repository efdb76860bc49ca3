/*
 * Dialog that edits a proxy setting made of a mode (0 none, 1 system, 2 custom), an address and a
 * port. The constructor seeds the public properties and the controls from the current values.
 * Every input handler goes through UpdateValidationState, which checks address and port only in
 * custom mode and turns the Save button on or off. Save copies the chosen mode and the trimmed
 * text back into the properties and sets Saved. The window follows app theme changes and closes
 * when the owner is clicked outside its bounds; both subscriptions are removed again in Closed.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using TorteRio.UI;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    /// <summary>
    /// Interaction logic for ProxySetupWindow.xaml
    /// </summary>
    public partial class ProxySetupWindow : Window
    {
        /// <summary>
        /// May be null; it is passed unchanged to each click-metric emit below.
        /// </summary>
        private readonly IMetricsSink? _metricsSink;

        /// <summary>
        /// 0 = none, 1 = system, 2 = custom, matching RadioNone, RadioSystem and RadioCustom.
        /// </summary>
        public int SelectedMode { get; private set; }
        /// <summary>
        /// Set to true only in Save_Click; closing by the close button or by clicking outside
        /// leaves it false, so a caller can tell a save from a cancel.
        /// </summary>
        public bool Saved { get; private set; }
        /// <summary>
        /// Holds the constructor value until Save replaces it with the trimmed AddressBox text;
        /// ProxyPort follows the same rule.
        /// </summary>
        public string ProxyAddress { get; private set; } = "";
        public string ProxyPort { get; private set; } = "";

        public ProxySetupWindow(int currentMode, string currentAddress, string currentPort, Window owner, IMetricsSink? metricsSink = null)
        {
            // An owner is required because the constructor subscribes to its PreviewMouseDown for
            // click-outside dismissal.
            ThrowIf.Argument.IsNull(owner, nameof(owner));
            _metricsSink = metricsSink;
            InitializeComponent();
            ThemeManager.ApplyToElement(this, ThemeManager.CurrentTheme);

            // Keep the title bar and colors in step with the app theme.
            SourceInitialized += (_, _) => ThemeManager.SyncTitleBar(this);
            // Detached in the next line's Closed handler so a closed window no longer reacts to
            // theme changes.
            App.ThemeChanged += OnAppThemeChanged;
            Closed += (_, _) => App.ThemeChanged -= OnAppThemeChanged;
            this.Owner = owner;

            SelectedMode = currentMode;
            ProxyAddress = currentAddress;
            ProxyPort = currentPort;

            // Exactly one radio is checked for modes 0 to 2; any other value leaves all three
            // unchecked, and Save would then record mode 2.
            RadioNone.IsChecked = currentMode == 0;
            RadioSystem.IsChecked = currentMode == 1;
            RadioCustom.IsChecked = currentMode == 2;
            AddressBox.Text = currentAddress;
            PortBox.Text = currentPort;
            if (currentMode == 2)
            {
                CustomFields.Visibility = Visibility.Visible;
            }
            // Prime the inline errors and the Save button against the restored values.
            UpdateValidationState();

            // Click-outside-to-dismiss: if a click on the owner lands outside this window
            // we close. The Closed handler detaches so the subscription does not leak
            // when the user saves/cancels.
            owner.PreviewMouseDown += OnOwnerMouseDown;
            Closed += (_, _) => owner.PreviewMouseDown -= OnOwnerMouseDown;
        }

        private void OnOwnerMouseDown(object? sender, MouseButtonEventArgs e)
        {
            // Before the window is loaded ActualWidth and ActualHeight are still 0, so every click
            // would count as outside and close it at once.
            if (!IsLoaded) return;

            try
            {
                // The position is taken relative to this window's top-left corner; for a 400 by
                // 300 window, a click at (-10, 50) fails the X test and closes the window, while
                // (120, 80) keeps it open. Closing this way does not set Saved.
                var position = e.GetPosition(this);
                bool isInsideWindow =
                    position.X >= 0 && position.Y >= 0 &&
                    position.X <= ActualWidth && position.Y <= ActualHeight;
                if (!isInsideWindow)
                {
                    Close();
                }
            }
            catch
            {
                // Handle edge cases where coordinate translation may fail
            }
        }

        /// <summary>
        /// The address and port rules apply only in custom mode, so the fields are shown and
        /// validation is rerun whenever that mode is entered or left.
        /// </summary>
        private void RadioCustom_Checked(object sender, RoutedEventArgs e)
        {
            CustomFields.Visibility = Visibility.Visible;
            UpdateValidationState();
        }

        private void RadioCustom_Unchecked(object sender, RoutedEventArgs e)
        {
            CustomFields.Visibility = Visibility.Collapsed;
            UpdateValidationState();
        }

        /// <summary>
        /// Any text edit reruns the full validation, so both error lines and the Save button always
        /// match the current text.
        /// </summary>
        private void ValidationField_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateValidationState();
        }

        /// <summary>
        /// Re-validates the address and port against the custom-mode rules and toggles the
        /// per-field inline error TextBlocks plus the Save button's enabled state. Called
        /// from every input handler so the trigger is uniform; the early-outs at the top
        /// guard against the XAML <c>TextChanged</c> handler firing inside
        /// <c>InitializeComponent()</c>, before <c>SaveButton</c> has been assigned.
        /// </summary>
        private void UpdateValidationState()
        {
            if (SaveButton == null) return;

            // Outside custom mode the address and port are ignored: both errors are hidden and
            // Save is enabled even if the boxes hold invalid text.
            if (RadioCustom.IsChecked != true)
            {
                AddressError.Visibility = Visibility.Collapsed;
                PortError.Visibility = Visibility.Collapsed;
                SaveButton.IsEnabled = true;
                return;
            }

            // Both fields are validated on every call so that the two error lines update together.
            var addressResult = ProxyValidator.ValidateProxyAddress(AddressBox.Text);
            var portResult = ProxyValidator.ValidatePort(PortBox.Text);

            ApplyFieldError(AddressError, addressResult);
            ApplyFieldError(PortError, portResult);

            // Example: with a valid address and a port result of PortNotNumeric, only the port
            // error appears and Save stays disabled until the port is fixed.
            SaveButton.IsEnabled = addressResult.IsValid && portResult.IsValid;
        }

        /// <summary>
        /// Maps a validation reason to a localized message key; any reason not listed in the switch
        /// hides the target error block instead of showing text.
        /// </summary>
        private static void ApplyFieldError(TextBlock target, ProxyValidationResult result)
        {
            string? resourceKey = result.Reason switch
            {
                ProxyValidationReason.AddressFormat => "PROXY_SETUP_INVALID_ADDRESS",
                ProxyValidationReason.AddressLeadingZero => "PROXY_SETUP_INVALID_ADDRESS_LEADING_ZERO",
                ProxyValidationReason.AddressOctetRange => "PROXY_SETUP_INVALID_ADDRESS_OCTET_RANGE",
                ProxyValidationReason.AddressReserved => "PROXY_SETUP_INVALID_ADDRESS_RESERVED",
                ProxyValidationReason.AddressHostnameTooLong => "PROXY_SETUP_INVALID_ADDRESS_TOO_LONG",
                ProxyValidationReason.PortNotNumeric => "PROXY_SETUP_INVALID_PORT_NOT_NUMERIC",
                ProxyValidationReason.PortLeadingZero => "PROXY_SETUP_INVALID_PORT_LEADING_ZERO",
                ProxyValidationReason.PortOutOfRange => "PROXY_SETUP_INVALID_PORT",
                _ => null,
            };

            if (resourceKey == null)
            {
                target.Visibility = Visibility.Collapsed;
                return;
            }

            // The text is looked up again on each validation, so it uses the language that is
            // current at that moment.
            target.Text = LocalizationManager.Instance.GetString(resourceKey);
            target.Visibility = Visibility.Visible;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Telemetry.MenuClickMetrics.Emit(_metricsSink, "SaveProxySettings");
            // The mode comes from the radio buttons; when neither None nor System is checked, the
            // mode falls through to 2.
            if (RadioNone.IsChecked == true) SelectedMode = 0;
            else if (RadioSystem.IsChecked == true) SelectedMode = 1;
            else SelectedMode = 2;

            // Trimmed so that surrounding whitespace typed in the boxes is not stored.
            ProxyAddress = AddressBox.Text.Trim();
            ProxyPort = PortBox.Text.Trim();
            // Saved is set before Close so that it is already true when the Closed handlers run
            // and when the caller reads it.
            Saved = true;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without touching the properties, so they keep the values passed to the
            // constructor.
            Close();
        }

        private void OpenSystemProxy_Click(object sender, RoutedEventArgs e)
        {
            Telemetry.MenuClickMetrics.Emit(_metricsSink, "OpenSystemProxySettings");
            // The ms-settings URI opens the Windows proxy settings page; UseShellExecute is needed
            // because the URI is not an executable file.
            Process.Start(new ProcessStartInfo("ms-settings:network-proxy") { UseShellExecute = true });
        }

        /// <summary>
        /// The theme is reapplied through the Dispatcher so the UI elements are only changed on
        /// their own thread, whichever thread raises the event.
        /// </summary>
        private void OnAppThemeChanged(object? sender, bool isDark)
        {
            // Reapply theme colors and title bar on the UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                ThemeManager.ApplyToElement(this, ThemeManager.CurrentTheme);
                ThemeManager.SyncTitleBar(this);
            });
        }
    }
}
