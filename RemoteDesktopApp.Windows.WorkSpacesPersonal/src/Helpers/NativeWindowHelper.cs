using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using TorteRio.UI;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers
{
    /// <summary>
    /// Native chrome for the program's dialogs: rounded corners and a title bar in the app theme once
    /// the HWND exists, refreshed on every app theme change until the window closes.
    /// </summary>
    internal static class NativeWindowHelper
    {
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        /// <summary>
        /// <paramref name="onRefresh"/> replaces the default refresh (re-theme the window and its
        /// title bar with the current theme) when the app theme changes.
        /// </summary>
        public static void Configure(Window window, AppTheme theme, Action? onRefresh = null)
        {
            ThrowIf.Argument.IsNull(window, nameof(window));

            window.SourceInitialized += (_, _) =>
            {
                ApplyRoundedCorners(new WindowInteropHelper(window).Handle);
                ThemeManager.SyncTitleBar(window, theme);
            };

            var refresh = onRefresh ?? (() =>
            {
                ThemeManager.ApplyToElement(window, ThemeManager.CurrentTheme);
                ThemeManager.SyncTitleBar(window);
            });
            // Theme events may be raised off the UI thread, so the refresh runs on the window's
            // dispatcher.
            EventHandler<bool> onThemeChanged = (_, _) => window.Dispatcher.InvokeAsync(refresh);
            App.ThemeChanged += onThemeChanged;
            // ThemeChanged is static; unsubscribing on close keeps it from holding the window.
            window.Closed += (_, _) => App.ThemeChanged -= onThemeChanged;
        }

        private static void ApplyRoundedCorners(IntPtr hwnd)
        {
            try
            {
                if (hwnd == IntPtr.Zero)
                    return;

                // 33 is DWMWA_WINDOW_CORNER_PREFERENCE, 2 is DWMWCP_ROUND.
                int cornerPreference = 2;
                DwmSetWindowAttribute(hwnd, 33, ref cornerPreference, sizeof(int));
            }
            catch
            {
                // Systems without DWM keep square corners.
            }
        }
    }
}
