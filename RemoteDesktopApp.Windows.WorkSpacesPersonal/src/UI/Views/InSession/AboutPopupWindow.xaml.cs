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
/// Window that displays application information when the About link is clicked in the toolbar.
/// </summary>
internal partial class AboutPopupWindow : Window
{
    /// <summary>
    /// Shared launcher logger; only used here for the construction trace.
    /// </summary>
    private readonly ILogger _logger;

    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

    internal bool ManuallyPositioned { get; set; }

    /// <summary>
    /// The window is themed at construction and then kept current by theme and locale events until
    /// Closed.
    /// </summary>
    public AboutPopupWindow(AboutPopupViewModel viewModel)
    {
        ThrowIf.Argument.IsNull(viewModel, nameof(viewModel));

        InitializeComponent();
        DataContext = viewModel;

        _logger = TelemetryHelper.GetLauncherLogger();
        // Themes the content before the HWND exists; the title bar can only be synced once a
        // handle is available.
        TorteRio.UI.ThemeManager.ApplyToElement(this, TorteRio.UI.ThemeManager.CurrentTheme);

        // Apply rounded corners and sync title-bar theme once the HWND is created.
        SourceInitialized += (_, _) =>
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            ApplyRoundedCorners(hwnd);
            TorteRio.UI.ThemeManager.SyncTitleBar(this);
        };

        // Subscribe to app theme changes so title bar and colours refresh on this open popup.
        App.ThemeChanged += OnAppThemeChanged;

        // Subscribe to locale changes so labels re-translate while the popup is open.
        Localization.LocalizationManager.Instance.PropertyChanged += OnLocaleChanged;

        // App.ThemeChanged and LocalizationManager.Instance outlive this window, so without
        // unsubscribing they would keep it alive and keep calling into it after close.
        Closed += (_, _) =>
        {
            App.ThemeChanged -= OnAppThemeChanged;
            Localization.LocalizationManager.Instance.PropertyChanged -= OnLocaleChanged;
        };

        _logger.Info("[AboutPopupWindow] Constructed (native window style)");
    }

    private void OnAppThemeChanged(object? sender, bool isDark)
    {
        // Theme events may be raised off the UI thread, so work is marshalled to this window's
        // dispatcher.
        Dispatcher.InvokeAsync(() =>
        {
            ThemeManager.ApplyToElement(this, ThemeManager.CurrentTheme);
            ThemeManager.SyncTitleBar(this);
        });
    }

    private void OnLocaleChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Dispatcher.InvokeAsync(() =>
            (DataContext as AboutPopupViewModel)?.RefreshLocalizedStrings());
    }

    private void ApplyRoundedCorners(IntPtr hwnd)
    {
        try
        {
            if (hwnd == IntPtr.Zero)
                return;

            // DWMWCP_ROUND = 2
            int cornerPreference = 2;
            // 33 is DWMWA_WINDOW_CORNER_PREFERENCE; the returned HRESULT is ignored, so systems
            // without corner support keep square corners.
            DwmSetWindowAttribute(hwnd, 33, ref cornerPreference, sizeof(int));
        }
        catch
        {
            // Silently fail if DWM is not available
        }
    }
}
