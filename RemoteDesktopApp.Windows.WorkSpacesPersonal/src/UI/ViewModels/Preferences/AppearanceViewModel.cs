using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

/// <summary>
/// The Appearance tab of the Settings window. Holds the theme and language choices
/// and the disconnect/exit confirmation toggles.
/// <list type="bullet">
/// <item><description>Theme — saved, reported as a metric and applied live, so the open
/// Settings windows refresh without a restart.</description></item>
/// <item><description>Language — saved, reported as a metric and handed to the
/// localization manager.</description></item>
/// <item><description>Show disconnect confirmation / Show exit confirmation — persisted only.</description></item>
/// </list>
/// </summary>
public partial class AppearanceViewModel : ViewModelBase
{
    private readonly ISettingsService _settingsService;
    private readonly IMetricsSink? _metricsSink;
    private readonly ILocalizationManager _localizationManager;

    [ObservableProperty]
    private string _selectedTheme;

    public AppearanceViewModel(
        ISettingsService settingsService,
        IMetricsSink? metricsSink = null,
        ILocalizationManager? localizationManager = null)
    {
        _settingsService = settingsService;
        _metricsSink = metricsSink;
        _localizationManager = localizationManager ?? LocalizationManager.Instance;
        // Backing fields are set directly so the change handlers do not run during construction,
        // which would save and emit metrics for values that did not change.
        _selectedTheme = settingsService.Settings.Theme;
        // A stored locale that is not in SupportedLanguages, or differs only in case, is replaced
        // by the matching supported entry or "en-US", so the ComboBox always has a selected item.
        _selectedLanguage = ResolveInitialLanguage(settingsService.Settings.Locale);
        _showDisconnectConfirmation = settingsService.Settings.ShowDisconnectConfirmation;
        _showExitConfirmation = settingsService.Settings.ShowExitConfirmation;
    }

    /// <summary>
    /// Returns the supported locale that matches the stored locale (case-insensitive);
    /// otherwise falls back to "en-US".
    /// </summary>
    private static string ResolveInitialLanguage(string locale)
    {
        foreach (LanguageOption option in SupportedLanguages)
        {
            // The entry's own casing is returned rather than the stored one, so "EN-us" becomes
            // "en-US".
            if (string.Equals(option.Locale, locale, StringComparison.OrdinalIgnoreCase))
                return option.Locale;
        }
        return "en-US";
    }

    /// <summary>
    /// Fires whenever the user picks a new theme. Parameter is the parsed
    /// EUCRemoteDesktopApp.UI.AppTheme enum value so the subscriber can hand
    /// it off without re-parsing strings.
    /// </summary>
    public event Action<TorteRio.UI.AppTheme>? ThemeChangeRequested;

    /// <summary>
    /// Fires whenever the user picks a new language. Parameter is the locale string
    /// (e.g. "en-US", "fr-FR") so the subscriber can handle it without re-parsing.
    /// </summary>
    public event Action<string>? LanguageChangeRequested;

    /// <summary>Available languages for the ComboBox.</summary>
    public static readonly IReadOnlyList<LanguageOption> SupportedLanguages = new List<LanguageOption>
    {
        new LanguageOption("en-US", "English"),
        new LanguageOption("fr-FR", "Français"),
        new LanguageOption("es-ES", "Español"),
        new LanguageOption("pt-BR", "Português"),
        new LanguageOption("de-DE", "Deutsch"),
        new LanguageOption("ko-KR", "한국어"),
        new LanguageOption("zh-CN", "中文"),
        new LanguageOption("ja-JP", "日本語"),
    };

    /// <summary>
    /// Instance wrapper over the static list so XAML can bind to it through the DataContext.
    /// </summary>
    public IReadOnlyList<LanguageOption> Languages => SupportedLanguages;

    [ObservableProperty]
    private string _selectedLanguage = "en-US";

    [ObservableProperty]
    private bool _showDisconnectConfirmation;

    [ObservableProperty]
    private bool _showExitConfirmation;

    partial void OnSelectedThemeChanged(string value)
    {
        _settingsService.Settings.Theme = value;
        // The save is not awaited, so the settings object is already updated in memory while the
        // write may still be in progress or may fail without notice.
        _settingsService.SaveAsync();
        MenuClickMetrics.EmitWithValue(_metricsSink, "ChangeTheme", value);

        // Apply theme immediately to the app and Settings window.
        var appTheme = TorteRio.UI.ThemeManager.Parse(value);
        try
        {
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            // The live refresh runs only on the UI thread; with no Application, or on another
            // thread, only the event below is raised.
            if (dispatcher?.CheckAccess() == true)
            {
                // Application state is synced from settings first, so each Settings window reads
                // the new theme when it refreshes.
                App.SyncThemeFromSettings();
                foreach (System.Windows.Window window in System.Windows.Application.Current!.Windows)
                {
                    if (window is Views.Preferences.SettingsWindow settingsWindow)
                    {
                        settingsWindow.RefreshTheme();
                    }
                }
                App.NotifyThemeChanged(TorteRio.UI.ThemeManager.IsWindowsInDarkMode());
            }
        }
        catch (Exception)
        {
            // Defensive: if dispatcher access fails, continue without the live refresh
        }
        // Raised after the refresh attempt whether or not it ran or threw.
        ThemeChangeRequested?.Invoke(appTheme);
    }

    partial void OnSelectedLanguageChanged(string value)
    {
        // An empty selection, such as the ComboBox clearing during rebinding, is ignored so the
        // saved locale is not overwritten with nothing.
        if (string.IsNullOrEmpty(value)) return;

        _settingsService.Settings.Locale = value;
        _settingsService.SaveAsync();
        MenuClickMetrics.EmitWithValue(_metricsSink, "ChangeLanguage", value);

        // Setting the locale raises the manager's change notification, which ConnectionsViewModel
        // listens to so it can rebuild its status text.
        _localizationManager.Locale = value;

        LanguageChangeRequested?.Invoke(value);
    }

    partial void OnShowDisconnectConfirmationChanged(bool value)
    {
        _settingsService.Settings.ShowDisconnectConfirmation = value;
        _settingsService.SaveAsync();
    }

    partial void OnShowExitConfirmationChanged(bool value)
    {
        _settingsService.Settings.ShowExitConfirmation = value;
        _settingsService.SaveAsync();
    }
}
