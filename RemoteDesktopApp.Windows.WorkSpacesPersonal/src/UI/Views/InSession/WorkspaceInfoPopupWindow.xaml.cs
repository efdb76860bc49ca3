using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Amazon.CalmeNix;
using TorteRio.UI;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.InSession;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.InSession;

/// <summary>
/// Window that displays workspace properties when the button is clicked.
/// </summary>
internal partial class WorkspaceInfoPopupWindow : Window
{
    private readonly ILogger _logger;

    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

    internal bool ManuallyPositioned { get; set; }

    /// <summary>
    /// Throws on a null view model before any window resources are created.
    /// </summary>
    public WorkspaceInfoPopupWindow(WorkspaceInfoPopupViewModel viewModel)
    {
        ThrowIf.Argument.IsNull(viewModel, nameof(viewModel));

        InitializeComponent();
        DataContext = viewModel;

        _logger = TelemetryHelper.GetLauncherLogger();
        // Set in code from the localization table and refreshed in OnLocaleChanged, so it tracks
        // live locale switches.
        Title = Localization.LocalizationManager.Instance.GetString("WORKSPACE_INFO_WINDOW_TITLE");
        TorteRio.UI.ThemeManager.ApplyToElement(this, TorteRio.UI.ThemeManager.CurrentTheme);

        // Apply rounded corners and sync title-bar theme once the HWND is created.
        SourceInitialized += (_, _) =>
        {
            // The handle is non-zero only from SourceInitialized onward, which is why corner setup
            // waits for this event.
            var hwnd = new WindowInteropHelper(this).Handle;
            ApplyRoundedCorners(hwnd);
            TorteRio.UI.ThemeManager.SyncTitleBar(this);
        };

        // Subscribe to app theme changes so title bar and colours refresh on this open window.
        App.ThemeChanged += OnAppThemeChanged;

        // Subscribe to locale changes so labels re-translate while the window is open.
        Localization.LocalizationManager.Instance.PropertyChanged += OnLocaleChanged;

        // Both event sources are app-wide; unsubscribing prevents the closed window being kept
        // alive and updated.
        Closed += (_, _) =>
        {
            App.ThemeChanged -= OnAppThemeChanged;
            Localization.LocalizationManager.Instance.PropertyChanged -= OnLocaleChanged;
        };

        _logger.Info("[WorkspaceInfoPopupWindow] Constructed (native window style)");
    }

    private void OnAppThemeChanged(object? sender, bool isDark)
    {
        // Marshals to the UI thread because the theme event can be raised from another thread.
        Dispatcher.InvokeAsync(() =>
        {
            ThemeManager.ApplyToElement(this, ThemeManager.CurrentTheme);
            ThemeManager.SyncTitleBar(this);
        });
    }

    private void OnLocaleChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Dispatcher.InvokeAsync(() =>
        {
            // Title is refreshed with the view model because it is not bound and would otherwise
            // keep the old language.
            Title = Localization.LocalizationManager.Instance.GetString("WORKSPACE_INFO_WINDOW_TITLE");
            (DataContext as WorkspaceInfoPopupViewModel)?.RefreshLocalizedStrings();
        });
    }

    private void ApplyRoundedCorners(IntPtr hwnd)
    {
        try
        {
            if (hwnd == IntPtr.Zero)
                return;

            // DWMWCP_ROUND = 2
            int cornerPreference = 2;
            // 33 selects the window corner preference attribute; failure leaves default corners,
            // and the catch covers a missing dwmapi.dll.
            DwmSetWindowAttribute(hwnd, 33, ref cornerPreference, sizeof(int));
        }
        catch
        {
            // Silently fail if DWM is not available
        }
    }
}
