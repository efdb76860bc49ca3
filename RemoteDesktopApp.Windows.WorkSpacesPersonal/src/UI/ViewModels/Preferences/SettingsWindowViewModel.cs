using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

/// <summary>
/// ViewModel for the consolidated Settings window. Hosts a left sidebar of
/// section tabs and swaps the right pane's content to whichever section is
/// selected.
/// </summary>
public partial class SettingsWindowViewModel : ViewModelBase, IDisposable
{
    public ObservableCollection<SettingsTabItem> Sections { get; }

    public AppearanceViewModel Appearance { get; }

    /// <summary>
    /// The section view-model currently shown in the content host. Raised via
    /// <see cref="OnSelectedSectionChanged"/> whenever
    /// <see cref="SelectedSection"/> changes.
    /// </summary>
    public ViewModelBase? SelectedSectionViewModel => SelectedSection?.SectionViewModel;

    [ObservableProperty]
    private SettingsTabItem? _selectedSection;

    // Captured from the ctor so OnSelectedSectionChanged can emit a section-
    // switch metric; the generated change hook only receives the new value.
    private readonly IMetricsSink? _metricsSink;
    private readonly ILocalizationManager _localization;

    // One-shot suppression: SelectSectionSilently clears this for the synchronous
    // SelectedSection write triggered by the host signals so the startup
    // default doesn't show up as "user clicked a tab" in the metric stream.
    private bool _sectionMetricsArmed;

    public SettingsWindowViewModel(
        ISettingsService settingsService,
        ILocalizationManager localization,
        IDeviceIdentity deviceIdentity,
        OnDemandUploadOrchestrator onDemandOrchestrator,
        IRegistrationStore registrationStore,
        RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.IMonitorEnumerator monitorEnumerator,
        string? activeRegCode = null,
        bool isInSession = false,
        IMetricsSink? metricsSink = null)
    {
        // settingsService, localization and registrationStore are checked up front; deviceIdentity
        // is dereferenced below without a check, so a null there fails only when the logs section
        // is built.
        ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));

        // Availability is fixed once here; changing the registration later does not update the
        // logs section while this window lives.
        var logUploadAvailability = ResolveLogUploadAvailability(registrationStore, activeRegCode);

        _metricsSink = metricsSink;
        _localization = localization;

        Appearance = new AppearanceViewModel(settingsService, metricsSink);
        var connections = new ConnectionsViewModel(settingsService, isInSession, metricsSink, localization);
        var display = new DisplayViewModel(settingsService, metricsSink);
        var logs = new LogsViewModel(
            settingsService,
            deviceIdentity.GetDeviceUUID(),
            onDemandOrchestrator,
            localization,
            TimeSpan.FromSeconds(15),
            logUploadAvailability,
            metricsSink);

        Sections = new ObservableCollection<SettingsTabItem>
        {
            new()
            {
                Label = localization["SETTINGS_TAB_APPEARANCE"],
                LabelKey = "SETTINGS_TAB_APPEARANCE",
                AutomationKey = "Appearance",
                IconKey = "Icon.PaintBrush",
                SectionViewModel = Appearance,
            },
            new()
            {
                Label = localization["SETTINGS_TAB_CONNECTIONS"],
                LabelKey = "SETTINGS_TAB_CONNECTIONS",
                AutomationKey = "Connections",
                IconKey = "Icon.Globe",
                SectionViewModel = connections,
            },
            // Display sits between Connections and Logs.
            new()
            {
                Label = localization["SETTINGS_TAB_DISPLAY"],
                LabelKey = "SETTINGS_TAB_DISPLAY",
                AutomationKey = "Display",
                IconKey = "Icon.Desktop",
                SectionViewModel = display,
            },
            new()
            {
                Label = localization["SETTINGS_TAB_LOGS"],
                LabelKey = "SETTINGS_TAB_LOGS",
                AutomationKey = "Logging",
                IconKey = "Icon.DocumentText",
                SectionViewModel = logs,
            },
        };

        // Subscribed before the first selection so labels stay current for the window's whole
        // life; Dispose detaches it.
        _localization.PropertyChanged += OnLocalizationChanged;
        // This write runs OnSelectedSectionChanged while _sectionMetricsArmed is still false, so
        // the startup default emits no switch metric.
        SelectedSection = Sections[0];
        // Armed only after the default is set; every later SelectedSection write counts as a user
        // switch unless routed through SelectSectionSilently.
        _sectionMetricsArmed = true;
    }

    /// <summary>
    /// Resolve log-upload availability from the registration matching
    /// <paramref name="activeRegCode"/>, falling back to the current
    /// registration if the active code didn't resolve.
    /// </summary>
    private static LogUploadAvailability ResolveLogUploadAvailability(IRegistrationStore registrationStore, string? activeRegCode)
    {
        // The lookup is case-insensitive, so "abc" matches a stored "ABC". A null or empty code
        // skips the list and goes straight to the current registration.
        var availEntity = !string.IsNullOrEmpty(activeRegCode)
            ? registrationStore.GetRegistrationList().FirstOrDefault(r =>
                  r.RegistrationCode.Equals(activeRegCode, System.StringComparison.OrdinalIgnoreCase))
            : null;
        // Also used when a non-empty code matches no stored registration.
        availEntity ??= registrationStore.GetCurrentRegistration();
        if (availEntity is null || string.IsNullOrEmpty(availEntity.RegionKey))
        {
            return LogUploadAvailability.NoRegistrationCode;
        }

        // An unknown region key is treated the same as a known region with upload disabled.
        if (!Regions.All.TryGetValue(availEntity.RegionKey, out var region) || !region.IsLogUploadEnabled)
        {
            return LogUploadAvailability.RegionNotSupported;
        }

        // Only an explicit false blocks upload; a missing setting at any level, or a null value,
        // leaves upload available.
        if (availEntity.DiagnosticUploadSetting?.AutoLogUploadSetting?.AdminSetting == false)
        {
            return LogUploadAvailability.AdminDisabled;
        }

        return LogUploadAvailability.Available;
    }

    /// <summary>
    /// Set the active section without emitting the user-facing
    /// <c>ChangeSettingsSection</c> menu-click metric. Used by the host
    /// signals so the metric stream stays clean of programmatic transitions.
    /// </summary>
    public void SelectSectionSilently(SettingsTabItem section)
    {
        // The previous state is restored rather than set to true, so a silent call made during
        // construction, before arming, does not arm metrics early.
        var wasArmed = _sectionMetricsArmed;
        _sectionMetricsArmed = false;
        // The finally block puts the flag back even if a change handler throws during the write.
        try
        {
            SelectedSection = section;
        }
        finally
        {
            _sectionMetricsArmed = wasArmed;
        }
    }

    private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Refresh tab labels and content-host section names in place. The
        // ObservableCollection items mutate, the binding refreshes — no
        // container swap means no select-then-restore dance.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Item[]")
        {
            // An empty property name or "Item[]" means the indexer's values changed, so every
            // label is read again from its stored key.
            foreach (var section in Sections)
            {
                section.Label = _localization[section.LabelKey];
            }
        }
    }

    /// <summary>
    /// Detach the localization listener and dispose every section
    /// view-model that implements <see cref="IDisposable"/>.
    /// </summary>
    public void Dispose()
    {
        // Detach first so a late language change cannot touch sections being disposed.
        _localization.PropertyChanged -= OnLocalizationChanged;
        foreach (var section in Sections)
        {
            if (section.SectionViewModel is IDisposable d)
            {
                d.Dispose();
            }
        }
    }

    partial void OnSelectedSectionChanged(SettingsTabItem? value)
    {
        // SelectedSectionViewModel is derived from SelectedSection, so the content host is only
        // refreshed by raising it here.
        OnPropertyChanged(nameof(SelectedSectionViewModel));
        // User switching the active section through the in-window sidebar.
        // SelectSectionSilently disarms _sectionMetricsArmed so the
        // host signals and the constructor's initial default don't pollute
        // the metric stream with synthetic switch entries.
        if (_sectionMetricsArmed && value is not null)
        {
            // AutomationKey is stable across languages, unlike Label, so the metric value does not
            // change with the UI language.
            MenuClickMetrics.EmitWithValue(_metricsSink, "ChangeSettingsSection", value.AutomationKey);
        }
    }
}
