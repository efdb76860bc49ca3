using System;
using System.ComponentModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

/// <summary>
/// The Connections tab of the Settings window. IPv6, QUIC, and proxy configuration,
/// read from and saved to ISettingsService.
/// </summary>
public partial class ConnectionsViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly ILocalizationManager _localization;
    private readonly IMetricsSink? _metricsSink;

    /// <summary>
    /// True when the Settings window was opened inside an active streaming session.
    /// Set once at construction time and kept immutable for the lifetime of the
    /// view model.
    /// </summary>
    public bool IsInSession { get; }

    /// <summary>
    /// True while a batch update is in progress (e.g. ResetToDefaults) so that
    /// intermediate property changes don't trigger a save for each individual
    /// setting. The batch caller saves once at the end.
    /// </summary>
    private bool _isBatchUpdate;

    // ── Network toggles ──────────────────────────────────────────────

    [ObservableProperty]
    private bool _useIpv6;

    [ObservableProperty]
    private bool _useQuicUdp;

    // ── Proxy configuration ──────────────────────────────────────────

    [ObservableProperty]
    private int _selectedProxyIndex;

    [ObservableProperty]
    private string _proxyHost = "";

    [ObservableProperty]
    private string _proxyPort = "";

    [ObservableProperty]
    private bool _showCustomProxyFields;

    [ObservableProperty]
    private bool _isProxyHostValid = true;

    [ObservableProperty]
    private bool _isProxyPortValid = true;

    [ObservableProperty]
    private string _proxyStatusText = string.Empty;

    public ConnectionsViewModel(
        ISettingsService settingsService,
        bool isInSession = false,
        IMetricsSink? metricsSink = null,
        ILocalizationManager? localization = null)
    {
        _settingsService = settingsService;
        IsInSession = isInSession;
        _metricsSink = metricsSink;
        _localization = localization ?? LocalizationManager.Instance;

        // Loading writes backing fields, so no save or metric fires for the initial values.
        LoadFromSettings();

        // Refresh ProxyStatusText when locale changes. The proxy status text is built via
        // _localization.GetString() inside UpdateProxyStatusText, which runs from property
        // setters — not from a {Binding}, so {Binding ..., Source={x:Static loc:LocalizationManager.Instance},
        // Mode=OneWay} markup can't observe a runtime locale swap. PropertyChangedEventManager
        // (vs `+=`) uses a WeakEventManager pattern so it does not extend the _localization
        // singleton's lifetime to the ViewModel and avoids the heap leak that ViewModel
        // instance-per-settings-open would otherwise produce.
        System.ComponentModel.PropertyChangedEventManager.AddHandler(
            _localization,
            OnLocalizationChanged,
            string.Empty);
    }

    private void OnLocalizationChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // "Item[]" is the indexer change a locale swap raises; an empty name means that everything
        // changed.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Item[]")
        {
            UpdateProxyStatusText();
        }
    }

    /// <summary>Load all network settings from ISettingsService into observable properties.</summary>
    private void LoadFromSettings()
    {
        var settings = _settingsService.Settings;

        _useIpv6 = settings.UseDualStackIPv6;
        // The setting is stored inverted: QUIC/UDP enabled means not TCP-only.
        _useQuicUdp = !settings.UseTcpOnly;

        // Map ProxyMode enum to ComboBox index
        _selectedProxyIndex = settings.ProxyMode switch
        {
            ProxyMode.None => (int)ProxyComboIndex.None,
            ProxyMode.OperatingSystem => (int)ProxyComboIndex.UseSystem,
            ProxyMode.Custom => (int)ProxyComboIndex.Custom,
            _ => (int)ProxyComboIndex.None,
        };

        _showCustomProxyFields = settings.ProxyMode == ProxyMode.Custom;
        _proxyHost = settings.CustomProxyAddress;
        _proxyPort = settings.CustomProxyPort;

        // This runs after all fields are set because it reads the properties that wrap them.
        UpdateProxyStatusText();
    }

    private void SaveIfNotBatching()
    {
        if (!_isBatchUpdate)
        {
            // The save is not awaited, so failures are not observed here.
            _ = _settingsService.SaveAsync();
        }
    }

    /// <summary>Update the proxy status text based on the current configuration.</summary>
    private void UpdateProxyStatusText()
    {
        ProxyStatusText = SelectedProxyIndex switch
        {
            (int)ProxyComboIndex.UseSystem => _localization.GetString("PROXY_SETUP_MODE_SYSTEM"),
            (int)ProxyComboIndex.Custom => !string.IsNullOrEmpty(ProxyHost) && !string.IsNullOrEmpty(ProxyPort)
                ? $"{ProxyHost}:{ProxyPort}"
                : !string.IsNullOrEmpty(ProxyHost)
                    ? ProxyHost
                    : _localization.GetString("CONNECTIONS_PROXY_STATUS_NOT_CONFIGURED"),
            _ => _localization.GetString("DISPLAY_TOGGLE_OFF"),
        };
    }

    // ── Change handlers ──────────────────────────────────────────────

    partial void OnUseIpv6Changed(bool value)
    {
        _settingsService.Settings.UseDualStackIPv6 = value;
        SaveIfNotBatching();
        // Metrics are skipped in batch mode, so a reset or a dialog apply does not log one toggle
        // event per field.
        if (!_isBatchUpdate) MenuClickMetrics.EmitToggle(_metricsSink, "ChangeIpv6", value);
    }

    partial void OnUseQuicUdpChanged(bool value)
    {
        _settingsService.Settings.UseTcpOnly = !value;
        SaveIfNotBatching();
        if (!_isBatchUpdate) MenuClickMetrics.EmitToggle(_metricsSink, "ChangeQuicUdp", value);
    }

    partial void OnSelectedProxyIndexChanged(int value)
    {
        var mode = value switch
        {
            (int)ProxyComboIndex.None => ProxyMode.None,
            (int)ProxyComboIndex.UseSystem => ProxyMode.OperatingSystem,
            (int)ProxyComboIndex.Custom => ProxyMode.Custom,
            _ => ProxyMode.None,
        };
        _settingsService.Settings.ProxyMode = mode;
        // Any proxy mode other than None turns on proxying for TCP.
        _settingsService.Settings.UseProxyForTcp = mode != ProxyMode.None;
        ShowCustomProxyFields = mode == ProxyMode.Custom;
        // The status text is rebuilt before saving so that it matches the new mode even while
        // batching.
        UpdateProxyStatusText();
        SaveIfNotBatching();
        if (!_isBatchUpdate)
        {
            var label = mode switch
            {
                ProxyMode.OperatingSystem => "System",
                ProxyMode.Custom => "Custom",
                _ => "None",
            };
            MenuClickMetrics.EmitWithValue(_metricsSink, "ChangeProxyMode", label);
        }
    }

    partial void OnProxyHostChanged(string value)
    {
        // An empty value is valid so the field can be cleared. An invalid host is flagged for the
        // view but not saved, so the last valid address stays in settings.
        var isValid = string.IsNullOrEmpty(value) || ProxyValidator.IsValidProxyAddress(value);
        IsProxyHostValid = isValid;

        if (!isValid)
            return;

        _settingsService.Settings.CustomProxyAddress = value;
        UpdateProxyStatusText();
        SaveIfNotBatching();
    }

    partial void OnProxyPortChanged(string value)
    {
        // Same rule as for the host: empty clears the port, and an invalid value stays visible but
        // unsaved.
        var isValid = string.IsNullOrEmpty(value) || ProxyValidator.IsValidPort(value);
        IsProxyPortValid = isValid;

        if (!isValid)
            return;

        _settingsService.Settings.CustomProxyPort = value;
        UpdateProxyStatusText();
        SaveIfNotBatching();
    }

    /// <summary>
    /// Holds a reference to the open proxy dialog so that at most one instance
    /// can be created. Set to null when the dialog closes.
    /// </summary>
    private RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences.ProxySetupWindow? _openProxyDialog;

    private bool CanOpenProxySetup() => _openProxyDialog == null;

    /// <summary>
    /// Opens the proxy setup dialog and applies the user's changes when the dialog
    /// is closed after saving. The dialog's owner is the window the source button
    /// belongs to (resolved via Window.GetWindow).
    ///
    /// Guarded by <see cref="CanOpenProxySetup"/> which checks whether a dialog is already
    /// tracked. The tracked dialog is cleared in its Closed event so the guard resets
    /// however the dialog is closed.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanOpenProxySetup))]
    private void OpenProxySetup(DependencyObject? source)
    {
        MenuClickMetrics.Emit(_metricsSink, "ManageProxy");
        // Window.GetWindow requires a non-null source. When the source is null or not inside any
        // window, the code throws below.
        var owner = source != null ? Window.GetWindow(source) : null;
        if (owner is null)
        {
            // The proxy setup command is fired by the Setup button inside the
            // Settings window — its CommandParameter binding wires `{Binding
            // RelativeSource={RelativeSource Self}}` which resolves to the Button
            // (DependencyObject). A null owner here means the binding regressed, so
            // fail loudly instead of falling back.
            throw new InvalidOperationException(
                "OpenProxySetup invoked without a source rooted in a Window — " +
                "the Setup button's CommandParameter binding may have regressed.");
        }
        var dialog = new RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences.ProxySetupWindow(
            SelectedProxyIndex,
            ProxyHost,
            ProxyPort,
            owner,
            _metricsSink);

        // The dialog is tracked before Show so that CanOpenProxySetup returns false and the Setup
        // button is disabled while the dialog is open.
        _openProxyDialog = dialog;
        OpenProxySetupCommand.NotifyCanExecuteChanged();

        dialog.Closed += (_, __) =>
        {
            // Cleared on every close, whether the user saved or cancelled, so the command becomes
            // usable again.
            _openProxyDialog = null;
            OpenProxySetupCommand.NotifyCanExecuteChanged();

            if (!dialog.Saved)
                return;

            // Batching keeps the three assignments from causing three saves and from emitting
            // proxy-mode metrics; one save follows below.
            _isBatchUpdate = true;
            try
            {
                // The mode is set before host and port, so the custom fields become visible before
                // the values arrive. Invalid values are rejected by the host and port handlers and
                // are not saved.
                SelectedProxyIndex = dialog.SelectedMode;
                ProxyHost = dialog.ProxyAddress;
                ProxyPort = dialog.ProxyPort;
            }
            finally
            {
                _isBatchUpdate = false;
            }
            _ = _settingsService.SaveAsync();
        };

        // Show, not ShowDialog: the dialog is modeless, which is why the single-instance guard is
        // needed.
        dialog.Show();
    }

    /// <summary>Reset all connection settings to their default values.</summary>
    [RelayCommand]
    private void ResetToDefaults()
    {
        MenuClickMetrics.Emit(_metricsSink, "ResetConnectionSettings");
        // Batch mode means one save at the end and only the reset metric, with no per-field
        // metrics.
        _isBatchUpdate = true;
        try
        {
            // Defaults are IPv6 on, QUIC/UDP on and no proxy. Setting a property to a value it
            // already holds fires no handler, but the final save still writes the current state.
            UseIpv6 = true;
            UseQuicUdp = true;
            SelectedProxyIndex = (int)ProxyComboIndex.None;
            ProxyHost = "";
            ProxyPort = "";
        }
        finally
        {
            _isBatchUpdate = false;
        }
        _ = _settingsService.SaveAsync();
    }

    /// <summary>Proxy combo box index values matching the XAML ComboBoxItem order.</summary>
    private enum ProxyComboIndex
    {
        /// <summary>
        /// These values must stay in step with the order of the ComboBoxItems in the XAML and with
        /// the indices the proxy dialog returns as SelectedMode.
        /// </summary>
        None = 0,
        UseSystem = 1,
        Custom = 2,
    }
}
