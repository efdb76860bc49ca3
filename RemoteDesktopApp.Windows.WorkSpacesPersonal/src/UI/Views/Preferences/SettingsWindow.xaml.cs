using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using TorteRio.UI;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using Microsoft.Win32;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Win32 message broadcast when a system-wide setting changes, including high-contrast
        /// toggles and scheme switches.
        /// </summary>
        private const int WM_SETTINGCHANGE = 0x001A;
        private HwndSource? _hwndSource;

        /// <summary>
        /// Tracks the last-applied high-contrast state so that <see cref="SettingChangeHook"/>
        /// can skip WM_SETTINGCHANGE messages that do not reflect an actual high-contrast
        /// state change.
        /// </summary>
        private bool _lastKnownHighContrast;

        /// <summary>Tracks the HC WindowColor at the time of the last theme apply.</summary>
        private System.Windows.Media.Color _lastKnownHcWindowColor;

        /// <summary>Tracks the HC WindowTextColor at the time of the last theme apply.</summary>
        private System.Windows.Media.Color _lastKnownHcWindowTextColor;

        /// <summary>
        /// The theme is applied before the HWND exists so the first frame already renders with the
        /// right brushes; title-bar sync is handed to NativeWindowHelper.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();

            var parsedTheme = ResolveCurrentTheme();
            bool isHighContrast = ThemeManager.IsHighContrastLive();
            ThemeManager.ApplyToElement(this, parsedTheme, isHighContrast);
            ApplySurfaceColors(parsedTheme, isHighContrast);
            NativeWindowHelper.Configure(this, parsedTheme, onRefresh: RefreshTheme);

            // Seeded from the same reading used for the initial apply, so the hook only reacts to
            // a later change of state.
            _lastKnownHighContrast = isHighContrast;

            // Subscribe to WM_SETTINGCHANGE so we can refresh the theme when high-contrast mode
            // is toggled while the window is open.
            SourceInitialized += OnSourceInitializedAddSettingChangeHook;
        }

        private void OnSourceInitializedAddSettingChangeHook(object? sender, EventArgs e)
        {
            // Initialise to the current system colors so the first WM_SETTINGCHANGE
            // is not mistakenly treated as a real change.
            _lastKnownHcWindowColor = System.Windows.SystemColors.WindowColor;
            _lastKnownHcWindowTextColor = System.Windows.SystemColors.WindowTextColor;

            // FromVisual returns null until the window has a presentation source, which is why the
            // hook is added in SourceInitialized rather than the constructor.
            _hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            _hwndSource?.AddHook(SettingChangeHook);
            // The hook is removed on close so messages arriving during teardown do not reach a
            // closed window.
            Closed += (_, _) => _hwndSource?.RemoveHook(SettingChangeHook);
        }

        private IntPtr SettingChangeHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SETTINGCHANGE)
            {
                // During dispatcher shutdown, queuing a refresh would post work that never runs or
                // touches disposed resources.
                if (Dispatcher.HasShutdownStarted)
                    return IntPtr.Zero;

                bool currentHC = ThemeManager.IsHighContrastLive();

                // Read the current colors directly from SystemColors.
                var currentHcWindowColor = System.Windows.SystemColors.WindowColor;
                var currentHcWindowTextColor = System.Windows.SystemColors.WindowTextColor;

                bool hcStateChanged = currentHC != _lastKnownHighContrast;

                // Within HC mode, ALSO re-apply when WindowColor or WindowTextColor have changed
                // (e.g. user switched from High Contrast Black to High Contrast White, both of
                // which report IsHighContrast=true). Without this, the window would keep the
                // colors it was associated with at open time.
                // Colour changes only count while in HC; outside HC the surface colours are fixed
                // per theme, so a system colour change has nothing to re-apply.
                bool hcColorChanged = currentHC
                    && (currentHcWindowColor != _lastKnownHcWindowColor
                        || currentHcWindowTextColor != _lastKnownHcWindowTextColor);

                if (hcStateChanged || hcColorChanged)
                {
                    // Baselines update before the refresh is queued, so repeated broadcasts for
                    // the same change queue only one refresh.
                    _lastKnownHighContrast = currentHC;
                    _lastKnownHcWindowColor = currentHcWindowColor;
                    _lastKnownHcWindowTextColor = currentHcWindowTextColor;

                    // Deferred at Background priority so the hook returns at once and SystemColors
                    // have settled before brushes are rebuilt.
                    Dispatcher.InvokeAsync(RefreshTheme, System.Windows.Threading.DispatcherPriority.Background);
                }
            }

            // Zero with handled left false lets WPF and the default procedure still process the
            // message.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Also called by NativeWindowHelper via onRefresh; unlike the constructor it re-syncs the
        /// title bar itself.
        /// </summary>
        internal void RefreshTheme()
        {
            // Skip when the window is no longer loaded or is detached from its presentation source.
            if (!IsLoaded || PresentationSource.FromVisual(this) == null)
                return;

            var parsedTheme = ResolveCurrentTheme();
            bool isHighContrast = ThemeManager.IsHighContrastLive();

            ThemeManager.ApplyToElement(this, parsedTheme, isHighContrast);
            ApplySurfaceColors(parsedTheme, isHighContrast);
            ThemeManager.SyncTitleBar(this, parsedTheme);
        }

        // ==================== PER-WINDOW SURFACE COLORS ====================

        private void ApplySurfaceColors(AppTheme theme, bool isHighContrast)
        {
            // Surface brushes are written into the window's own Resources, so they override any
            // same-key brushes ApplyToElement provides.
            if (isHighContrast)
            {
                // Under HC, surface brushes use the live system colors so switching
                // between HC Black and HC White works.
                var windowBrush  = MakeBrush(System.Windows.SystemColors.WindowColor);
                var controlBrush = MakeBrush(System.Windows.SystemColors.ControlColor);
                Resources["Settings.Body"]         = windowBrush;
                Resources["Settings.Nav"]          = windowBrush;
                // ControlColor is the OS button-face colour, giving cards contrast against the
                // window background under HC.
                Resources["Settings.Card"]         = controlBrush;  // OS button-face color
                Resources["Settings.CardElevated"] = windowBrush;   // window face under HC
            }
            else
            {
                // Detect dark mode, honouring the OS setting when the theme follows the system.
                bool isDarkTheme = IsEffectiveDark(theme);

                // Dark values step up in lightness from body to elevated card (1C, 29, 2C, 33) so
                // layers stay distinguishable.
                Resources["Settings.Body"]         = MakeBrush(isDarkTheme ? "#1C1C1C" : "#FFFFFF");
                Resources["Settings.Nav"]          = MakeBrush(isDarkTheme ? "#2C2C2C" : "#FFFFFF");
                Resources["Settings.Card"]         = MakeBrush(isDarkTheme ? "#292929" : "#F3F3F3");
                Resources["Settings.CardElevated"] = MakeBrush(isDarkTheme ? "#333333" : "#FFFFFF");
            }
        }

        private static SolidColorBrush MakeBrush(string hex)
        {
            var brush = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(hex));
            // Frozen brushes are immutable and shareable across threads; windowBrush is reused for
            // three keys.
            brush.Freeze();
            return brush;
        }

        private static SolidColorBrush MakeBrush(System.Windows.Media.Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        private static AppTheme ResolveCurrentTheme()
        {
            // A missing service container or settings service yields null, which Parse receives as
            // the theme name.
            var settingsService = App.Services?.GetService(typeof(ISettingsService)) as ISettingsService;
            return ThemeManager.Parse(settingsService?.Settings.Theme);
        }

        /// <summary>Returns true when the effective rendered theme is Dark (explicit Dark, or System + dark OS).</summary>
        private static bool IsEffectiveDark(AppTheme theme)
        {
            if (theme == AppTheme.Dark) return true;
            // System follows the OS app setting; HighContrast or any other value falls through to
            // light colours.
            if (theme == AppTheme.System) return IsOsDarkMode();
            return false;
        }

        /// <summary>Reads HKCU AppsUseLightTheme; returns true when OS is configured for dark mode.</summary>
        private static bool IsOsDarkMode()
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser
                    .OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
                // Zero means dark; a missing key, missing value or non-int value counts as light.
                return key?.GetValue("AppsUseLightTheme") is int v && v == 0;
            }
            catch { return false; }
        }
    }
}
