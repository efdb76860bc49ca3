/*
 * Exposes the high-DPI display preference as a bindable toggle: the value is read from the
 * settings service once at construction, and each later change is written back, saved and reported
 * as a toggle metric.
 */
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

public partial class DisplayViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IMetricsSink? _metricsSink;

    [ObservableProperty]
    private bool _enableHighDpi;

    public DisplayViewModel(ISettingsService settingsService, IMetricsSink? metricsSink = null)
    {
        _settingsService = settingsService;
        _metricsSink = metricsSink;
        LoadFromSettings();
    }

    private void LoadFromSettings()
    {
        var settings = _settingsService.Settings;
        // Writing the backing field instead of the generated property skips
        // OnEnableHighDpiChanged, so loading neither saves nor emits a metric.
        _enableHighDpi = settings.EnableHighDpi;
    }

    partial void OnEnableHighDpiChanged(bool value)
    {
        _settingsService.Settings.EnableHighDpi = value;
        _settingsService.SaveAsync();
        MenuClickMetrics.EmitToggle(_metricsSink, "ChangeHighDpi", value);
    }
}
