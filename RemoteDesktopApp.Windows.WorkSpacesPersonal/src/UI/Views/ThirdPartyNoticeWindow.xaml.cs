/*
 * Builds a modal about-style notice dialog that fills its text blocks from localized strings, app
 * settings and assembly metadata, with hard-coded fallbacks whenever a lookup returns null. Once
 * the native window handle exists, it asks the desktop window manager for rounded corners, syncs
 * the title bar theme and installs a message hook that blocks moving the window. It re-applies the
 * current theme whenever the app raises its theme-changed event, and stops listening when the
 * window closes. Its buttons set DialogResult, and its hyperlinks open in the system's default
 * handler.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Utilities;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views
{
    /// <summary>
    /// Third-party notice dialog.
    /// Displays product name, version, and copyright notice.
    /// </summary>
    internal partial class ThirdPartyNoticeWindow : Window
    {
        /// <summary>
        /// Compared against wParam masked with 0xFFF0, because Windows uses the low four bits of a
        /// WM_SYSCOMMAND wParam internally.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_MOVE = 0xF010;

        /// <summary>
        /// The returned HRESULT is ignored by its caller, so a failure only means square corners.
        /// </summary>
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public ThirdPartyNoticeWindow()
        {
            InitializeComponent();

            // Set product name
            var appName = LocalizationManager.Instance.GetString("APP_NAME");
            productNameText.Text = appName ?? "Amazon WorkSpaces";

            // Set version information
            var productVersion = ConfigurationManager.AppSettings["ProductVersion"] ?? "0.0.0";
            // The build label uses the fourth component of the entry assembly's version, not the
            // configured ProductVersion; it falls back to "0" when there is no entry assembly or
            // version.
            var revision = Assembly.GetEntryAssembly()?.GetName().Version?.Revision.ToString() ?? "0";
            var clientVersionLabel = LocalizationManager.Instance.GetString("ABOUT_CLIENT_VERSION") ?? "Client version:";
            clientVersionText.Text = $"{clientVersionLabel} {VersionHelper.FormatVersionWithoutBuild(productVersion)} (Build {revision})";

            var dcvSdkVersion = VersionHelper.GetDcvSdkVersion();
            var dcvSdkVersionLabel = LocalizationManager.Instance.GetString("ABOUT_DCV_SDK_VERSION") ?? "DCV SDK version:";
            dcvVersionText.Text = $"{dcvSdkVersionLabel} {dcvSdkVersion}";

            // Set copyright notice
            var copyrightOwner = LocalizationManager.Instance.GetString("ABOUT_COPYRIGHT_OWNER") ?? "© {0}, Amazon Web Services, Inc. or its affiliates.";
            var allRights = LocalizationManager.Instance.GetString("ABOUT_ALL_RIGHTS_RESERVED") ?? "All rights reserved.";
            // The owner string's {0} placeholder receives the current year, so a localized string
            // must keep that placeholder to show it.
            copyrightText.Text = string.Format(copyrightOwner, DateTime.Now.Year) + "\n" + allRights;

            // Apply theme to this window
            TorteRio.UI.ThemeManager.ApplyToElement(this, TorteRio.UI.ThemeManager.CurrentTheme);

            // The HWND does not exist until SourceInitialized, so the native calls and the hook
            // registration must wait for this event.
            SourceInitialized += (_, _) =>
            {
                var hwnd = new WindowInteropHelper(this).Handle;
                ApplyRoundedCorners(hwnd);
                TorteRio.UI.ThemeManager.SyncTitleBar(this);
                HwndSource.FromHwnd(hwnd)?.AddHook(WndProc);
            };

            // Subscribe to theme changes so this window follows the current theme
            App.ThemeChanged += OnAppThemeChanged;
            // Unsubscribing on close keeps the app-wide event from holding a reference to a closed
            // window.
            Closed += (_, _) => App.ThemeChanged -= OnAppThemeChanged;
        }

        private void OnAppThemeChanged(object? sender, bool isDark)
        {
            // The event may be raised on another thread, so the call re-enters itself
            // asynchronously on this window's UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => OnAppThemeChanged(sender, isDark));
                return;
            }
            TorteRio.UI.ThemeManager.ApplyToElement(this, TorteRio.UI.ThemeManager.CurrentTheme);
            TorteRio.UI.ThemeManager.SyncTitleBar(this);
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            // When shown with ShowDialog, setting DialogResult closes the window and returns this
            // value to the caller.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute lets the URL open in the default browser; any launch failure is
                // swallowed and the dialog stays open.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch { }
            // Marking the event handled stops the Hyperlink from attempting its own navigation.
            e.Handled = true;
        }

        private static void ApplyRoundedCorners(IntPtr hwnd)
        {
            try
            {
                if (hwnd == IntPtr.Zero) return;
                // DWMWCP_ROUND = 2
                int value = 2;
                DwmSetWindowAttribute(hwnd, 33 /* DWMWA_WINDOW_CORNER_PREFERENCE */, ref value, sizeof(int));
            }
            catch { }
        }

        /// <summary>
        /// Setting handled for SC_MOVE keeps the message from reaching default processing, so
        /// neither title-bar dragging nor the system-menu Move command can reposition the window;
        /// every other message passes through unhandled.
        /// </summary>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Block user-initiated move (title bar drag / SC_MOVE).
            if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xFFF0) == SC_MOVE)
            {
                handled = true;
                return IntPtr.Zero;
            }
            return IntPtr.Zero;
        }
    }
}
