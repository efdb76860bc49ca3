using System;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Amazon.CalmeNix;
using TorteRio.UI;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Web.WebView2.Core;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.UserControls.LoginMessagePanel
{
    public partial class LoginMessagePanelView : UserControl, IDisposable
    {
        /// <summary>
        /// Setting this property to text renders it; setting null or whitespace clears the panel.
        /// </summary>
        public static readonly DependencyProperty LoginMessageProperty =
            DependencyProperty.Register(nameof(LoginMessage), typeof(string), typeof(LoginMessagePanelView),
                new PropertyMetadata(null, OnLoginMessageChanged));

        public static readonly DependencyProperty IsOverlayActiveProperty =
            DependencyProperty.Register(nameof(IsOverlayActive), typeof(bool), typeof(LoginMessagePanelView),
                new PropertyMetadata(false, OnIsOverlayActiveChanged));

        public string LoginMessage
        {
            get => (string)GetValue(LoginMessageProperty);
            set => SetValue(LoginMessageProperty, value);
        }

        public bool IsOverlayActive
        {
            get => (bool)GetValue(IsOverlayActiveProperty);
            set => SetValue(IsOverlayActiveProperty, value);
        }

        private const string
            ContentWrapperId =
                "__content"; // id of the inner wrapper whose computed size we measure to size the WebView2 panel.

        // Subfolder under the WebView2 user-data dir for this control's environment.
        private const string UserDataSubfolder = "LoginMessage";

        // Document with id="__content" wrapped around the body's text content. Measuring the
        // wrapper's bounding rect (rather than the document root) means the panel is sized to
        // the content, falling back to the document's scroll height when the wrapper is missing.
        private const string
            MeasureContentHeightScript =
                "(function(){var c=document.getElementById('" + ContentWrapperId +
                "');if(c){return Math.ceil(c.getBoundingClientRect().height);}return document.documentElement.scrollHeight;})()";

        /// <summary>
        /// Navigating to this blank document clears the message without tearing down the WebView2
        /// environment.
        /// </summary>
        private const string EmptyDocument = "<html><body><div id=\"" + ContentWrapperId + "\"></div></body></html>";

        // Used by ResizeLoginMessagePanelToContentAsync to ensure the last body line is not clipped
        private const double HeightFudgePixels = 2;

        // Palette — must match light.xaml / dark.xaml theme resources
        private const string LightBackgroundColor = "#F2F2F2"; // M_Neutral_100 (new palette)
        private const string LightBorderColor = "#E0E0E0";    // M_Neutral_150
        private const string LightTextColor = "#4D4D4D";    // M_Neutral_400
        private const string LightLinkColor = "#0073BB"; // M_Blue_300 (new palette)
        private const string LightLinkHoverColor = "#005A94"; // M_Blue_400 (new palette)

        private const string DarkBackgroundColor =
            "#383838"; // per style: #383838 (covers both AppBackground and M_Neutral_800)
        private const string DarkBorderColor = "#404040"; // DarkAppBorder — derived, not in style tables
        private const string DarkTextColor = "#B3B3B3"; // M_Neutral_300 (new palette)
        private const string DarkLinkColor = "#0078D4"; // derived — dark M_Blue_300 not specified in new palette
        private const string DarkLinkHoverColor = "#479EF5"; // derived

        private ILogger _logger;

        private ILogger Logger
            => _logger ??= App.Services?.GetService<ILogger>();

        private IUrlLauncherService _urlLauncher;
        private IUrlLauncherService UrlLauncher => _urlLauncher ??= App.Services?.GetService<IUrlLauncherService>();

        private bool _webViewInitialized;
        private bool _disposed;
        private bool _isDarkMode;
        private string _currentLoginMessage;

        public LoginMessagePanelView()
        {
            InitializeComponent();
            Unloaded += OnUnloaded;

            _isDarkMode = ThemeManager.IsWindowsInDarkMode();
            ApplyThemeColors();

            App.ThemeChanged += OnAppThemeChanged;
        }

        // ----- Theme handling -----

        private void OnAppThemeChanged(object sender, bool isDarkMode)
        {
            // The comparison runs on whichever thread raises the event, so duplicate notifications
            // are dropped before anything is queued for the dispatcher.
            if (_disposed || _isDarkMode == isDarkMode) return;
            _isDarkMode = isDarkMode;

            // The theme change may be raised off the dispatcher thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Dispose may have run before this queued action executes.
                if (_disposed) return;

                ApplyThemeColors();

                // Re-render the current message with the new theme palette (but only if the panel is
                // currently displayed)
                if (!string.IsNullOrWhiteSpace(_currentLoginMessage) && _webViewInitialized)
                    _ = RenderLoginMessageAsync(_currentLoginMessage);
            }));
        }

        /// <summary>
        /// The login message panel contributes its own border/background to the host shell.
        /// This method tints the outer Border and the WebView2 default-background colour to match
        /// the active theme, so the panel reads as a coherent unit even before the embedded
        /// document finishes painting.
        /// </summary>
        private void ApplyThemeColors()
        {
            string bg = _isDarkMode ? DarkBackgroundColor : LightBackgroundColor;
            string border = _isDarkMode ? DarkBorderColor : LightBorderColor;

            LoginMessagePanel.Background = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(bg));
            LoginMessagePanel.BorderBrush = new SolidColorBrush(
                (Color)ColorConverter.ConvertFromString(border));

            // The WebView2 default background colour is what the WebView paints before the
            // document itself is painted.
            LoginMessageWebView.DefaultBackgroundColor = System.Drawing.ColorTranslator.FromHtml(bg);
        }

        // ----- Properties -----

        private static void OnLoginMessageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // e.NewValue is null when the property is cleared; both null and whitespace take the
            // clear branch.
            var panel = (LoginMessagePanelView)d;
            var newValue = (string)e.NewValue;

            if (!string.IsNullOrWhiteSpace(newValue))
            {
                panel._currentLoginMessage = newValue;
                // The render is started without awaiting it. Errors are logged inside
                // RenderLoginMessageAsync, and the lock runs successive renders one at a time.
                _ = panel.RenderLoginMessageAsync(newValue);
            }
            else
            {
                panel._currentLoginMessage = null;
                _ = panel.ClearLoginMessageAsync();
            }
        }

        /// <summary>
        /// Visibility.Hidden keeps the layout space, so the panel does not collapse while the
        /// overlay is showing.
        /// </summary>
        private static void OnIsOverlayActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (LoginMessagePanelView)d;
            var isActive = (bool)e.NewValue;

            // Hide the WebView while the parent overlay is active so it doesn't show
            // through the semi-transparent overlay
            panel.LoginMessageWebView.Visibility = isActive ? Visibility.Hidden : Visibility.Visible;
        }

        // ----- WebView2 initialization -----

        private async Task RenderLoginMessageAsync(string rawHtml)
        {
            if (string.IsNullOrWhiteSpace(rawHtml) || _disposed)
                return;

            // ConfigureAwait(true) keeps the continuation on the dispatcher, so the WebView2 calls
            // below run on the UI thread; false means the semaphore was disposed while waiting.
            if (!await AcquireInitLockAsync().ConfigureAwait(true))
                return;

            try
            {
                // Dispose can run while this call is waiting for the lock, so the flag is checked
                // again once the lock is held.
                if (_disposed)
                    return;

                // Initialization happens under the lock, so two quick message changes cannot both
                // create an environment or attach the handlers twice.
                if (!_webViewInitialized)
                    await InitializeLoginMessageWebViewAsync();

                // CoreWebView2 can still be null when initialization did not complete, and the
                // null check makes this render do nothing in that case.
                LoginMessageWebView.CoreWebView2?.NavigateToString(WrapInDocument(rawHtml, _isDarkMode));
            }
            catch (Exception ex)
            {
                Logger?.Warning($"[LoginMessageWebView] Render failed: {ex.Message}");
            }
            finally
            {
                ReleaseInitLock();
            }
        }

        private async Task ClearLoginMessageAsync()
        {
            // Before the first render nothing has been shown, so clearing needs no WebView2 setup
            // and returns at once.
            if (_disposed || !_webViewInitialized)
                return;

            if (!await AcquireInitLockAsync().ConfigureAwait(true))
                return;

            try
            {
                if (_disposed)
                    return;

                // Navigating to an empty document raises NavigationCompleted, which measures the
                // blank page and shrinks the panel to fit it.
                LoginMessageWebView.CoreWebView2?.NavigateToString(EmptyDocument);
            }
            catch (Exception ex)
            {
                Logger?.Warning($"[LoginMessageWebView] Clear failed: {ex.Message}");
            }
            finally
            {
                ReleaseInitLock();
            }
        }

        private async Task InitializeLoginMessageWebViewAsync()
        {
            // Per-process user-data folder under the temp dir, kept in this control's own subfolder.
            string userDataFolder = Path.Combine(
                Path.GetTempPath(), "Amazon WorkSpaces", "webview2", UserDataSubfolder,
                $"instance-{Environment.ProcessId}");
            // The browser runtime is loaded from a WebView2 folder next to the application. The
            // process id in the data folder keeps two client processes from sharing one profile.
            var env = await CoreWebView2Environment.CreateAsync(
                Path.Combine(AppContext.BaseDirectory, "WebView2"),
                userDataFolder);

            await LoginMessageWebView.EnsureCoreWebView2Async(env);

            ConfigureLoginMessageWebViewSettings();

            // Links must open in the user's default browser, never inside the panel or in a
            // WebView2 child window.
            LoginMessageWebView.NavigationStarting += OnLoginMessageNavigationStarting;
            // Every NavigationCompleted, including the one after a clear, resizes the panel to its
            // content.
            LoginMessageWebView.NavigationCompleted += OnLoginMessageNavigationCompleted;
            LoginMessageWebView.CoreWebView2.NewWindowRequested += OnLoginMessageNewWindowRequested;

            // This flag is set only after every handler is attached, so Dispose detaches handlers
            // only when they were actually added.
            _webViewInitialized = true;
        }

        private void ConfigureLoginMessageWebViewSettings()
        {
            // This is called right after EnsureCoreWebView2Async; the null check returns without
            // applying any settings if the core is still missing.
            if (LoginMessageWebView.CoreWebView2 == null) return;

            var s = LoginMessageWebView.CoreWebView2.Settings;

            // JavaScript stays enabled so the content height can be measured with ExecuteScriptAsync.
            // Micro-interactions the WebView exposes by default are stripped — this panel is a
            // one-way text surface, not a browser tab.
            s.IsScriptEnabled = true;
            s.AreHostObjectsAllowed = false;              // no WPF bindings into page context
            s.IsWebMessageEnabled = false;                // no chromeless web UI to talk back
            s.IsZoomControlEnabled = false;               // resize is driven by the control, not the user
            s.AreBrowserAcceleratorKeysEnabled = false;   // disables F5, Ctrl+P, Ctrl+U, Ctrl+F, etc.
            s.IsPinchZoomEnabled = false;
            s.IsSwipeNavigationEnabled = false;
            s.IsStatusBarEnabled = false;                 // URL hover toolbar in the lower-left corner
            s.AreDefaultContextMenusEnabled = false;      // right-click → View Source / Inspect / Save As
            s.IsBuiltInErrorPageEnabled = false;          // "This page isn't available" stock UI
            s.AreDefaultScriptDialogsEnabled = false;     // suppress alert/confirm/prompt in message body
            s.IsGeneralAutofillEnabled = false;           // login message never has a form for autofill
            s.IsPasswordAutosaveEnabled = false;          // skip "Save password?" prompts
            s.AreDevToolsEnabled = false;                 // F12 → DevTools opens a separate top-level Chromium window

            // Match the WebView's content colours to the host's resolved theme instead of letting
            // Chromium pick the "system" colour scheme, so native UI like scrollbars uses the
            // same palette as the panel.
            LoginMessageWebView.CoreWebView2.Profile.PreferredColorScheme =
                _isDarkMode ? CoreWebView2PreferredColorScheme.Dark : CoreWebView2PreferredColorScheme.Light;
        }

        /// <summary>
        /// Wraps the raw HTML message in a themed document whose body content sits inside an
        /// element with id="__content", so the panel can be sized to the wrapper's height.
        /// The Content-Security-Policy blocks scripts and other active content while allowing
        /// inline styles and HTTPS / data images.
        /// </summary>
        private static string WrapInDocument(string rawHtml, bool isDarkMode)
        {
            string bg = isDarkMode ? DarkBackgroundColor : LightBackgroundColor;
            string text = isDarkMode ? DarkTextColor : LightTextColor;
            string link = isDarkMode ? DarkLinkColor : LightLinkColor;
            string hoverLink = isDarkMode ? DarkLinkHoverColor : LightLinkHoverColor;
            // The track is transparent, so these thumb colours are chosen against the panel
            // background: #505050 on dark and #D0D0D0 on light.
            string thumb = isDarkMode ? "#505050" : "#D0D0D0";  // thumb colour approximating native Windows dark/light scrollbar on #383838/#F2F2F2 background
            string thumbHover = isDarkMode ? "#8A8A8A" : "#808080";  // slightly lighter on hover

            return $$"""
                     <!DOCTYPE html>
                     <html lang="en">
                     <head>
                     <meta charset="utf-8">
                     <meta http-equiv="Content-Security-Policy" content="default-src 'none'; style-src 'unsafe-inline'; script-src 'none'; img-src https: data:; font-src 'self';">
                     <style>
                       html, body {
                         margin: 0;
                         padding: 0;
                         background-color: {{bg}};
                         color: {{text}};
                         font-family: 'Segoe UI', 'Segoe UI Web', sans-serif;
                         font-size: 12px;
                         line-height: 1.5;
                         scrollbar-width: thin;
                         scrollbar-color: {{thumb}} transparent;
                       }
                       body {
                         overflow-x: hidden;
                         overflow-y: auto;
                         word-wrap: break-word;
                       }
                       /* WebKit scrollbar styling */
                       ::-webkit-scrollbar {
                         width: 8px;
                         height: 8px;
                       }
                       ::-webkit-scrollbar-track {
                         background: transparent;
                         margin: 4px 0;
                         border-radius: 4px;
                       }
                       ::-webkit-scrollbar-thumb {
                         background: {{thumb}};
                         border-radius: 4px;
                         border: 2px solid transparent;
                         background-clip: padding-box;
                       }
                       ::-webkit-scrollbar-thumb:hover {
                         background: {{thumbHover}};
                         background-clip: padding-box;
                       }
                       /* Padding on the wrapper so its bounding rect matches the visual footprint. */
                       #__content {
                         padding: 16px 14px;
                         text-align: center;
                       }
                       a {
                         color: {{link}};
                         text-decoration: underline;
                       }
                       a:hover {
                         color: {{hoverLink}};
                       }
                       /* Cap children to body width so absolute pixel sizes can't blow out the panel. */
                       body, body * { max-width: 100%; }
                     </style>
                     </head>
                     <body><div id="__content">{{rawHtml}}</div></body>
                     </html>
                     """;
        }

        // ----- Navigation safety -----

        private void OnLoginMessageNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Our own NavigateToString payloads have an empty/about: URI and pass through
            if (string.IsNullOrEmpty(e.Uri) ||
                e.Uri.StartsWith("about:", StringComparison.OrdinalIgnoreCase) ||
                e.Uri.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
                return;

            // Anything else here came from a <a href> click inside the message — the
            // WebView itself must not navigate away. Cancel and hand off to the host browser.
            e.Cancel = true;
            // The URI comes straight from the click, and OpenExternally passes on only https, http
            // and mailto.
            OpenExternally(e.Uri);

            // Re-render the message so the panel keeps showing it.
            if (!string.IsNullOrWhiteSpace(_currentLoginMessage))
                LoginMessageWebView.CoreWebView2?.NavigateToString(WrapInDocument(_currentLoginMessage, _isDarkMode));
        }

        /// <summary>
        /// Handled with no new window given means no child window is created, whatever target the
        /// link or script asked for.
        /// </summary>
        private void OnLoginMessageNewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Cancel the child-window spawn target=_blank / window.open would otherwise create.
            e.Handled = true;
            OpenExternally(e.Uri);
        }

        /// <summary>
        /// This is async void because it is an event handler, so every exception has to be caught
        /// here or it would reach the dispatcher.
        /// </summary>
        private async void OnLoginMessageNavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (!e.IsSuccess || _disposed) return;
            try
            {
                await ResizeLoginMessagePanelToContentAsync();
            }
            catch (Exception ex)
            {
                Logger?.Warning($"[LoginMessageWebView] Resize failed: {ex.Message}");
            }
        }

        /// <summary>
        /// The panel height follows the measured content. For example, a wrapper measured at 58 px
        /// gives a panel height of 60 px.
        /// </summary>
        private async Task ResizeLoginMessagePanelToContentAsync()
        {
            if (LoginMessageWebView.CoreWebView2 == null || _disposed) return;

            // ExecuteScriptAsync returns the script result as JSON text, so a number comes back as
            // plain digits such as "58".
            string result = await LoginMessageWebView.CoreWebView2.ExecuteScriptAsync(MeasureContentHeightScript);
            // The panel may have been disposed while the script was running, so the flag is
            // checked again before the height is changed.
            if (string.IsNullOrEmpty(result) || _disposed) return;
            // The invariant culture is needed because JSON always uses '.' as the decimal
            // separator, whatever the user's locale. If the text cannot be parsed, the current
            // height is kept.
            if (!double.TryParse(result, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out double contentHeight))
                return;
            LoginMessagePanel.Height = contentHeight + HeightFudgePixels;
        }

        private void OpenExternally(string url)
        {
            // Only https, http and mailto links are handed to the launcher; any other scheme
            // is rejected before the OS handler is invoked.
            try
            {
                IUrlLauncherService launcher = UrlLauncher;
                if (launcher == null)
                {
                    Logger?.Warning("[LoginMessageWebView] Cannot launch URL — UrlLauncherService unavailable");
                    return;
                }

                launcher.TryOpenUrl(url, UrlScheme.Https, UrlScheme.Http, UrlScheme.Mailto);
            }
            catch (Exception ex)
            {
                Logger?.Warning($"[LoginMessageWebView] External URL launch failed: {ex.Message}");
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        public void Dispose()
        {
            // Dispose can be reached from both Unloaded and an explicit call; this flag makes the
            // second call do nothing.
            if (_disposed) return;
            _disposed = true;

            Unloaded -= OnUnloaded;
            App.ThemeChanged -= OnAppThemeChanged;

            if (_webViewInitialized)
            {
                LoginMessageWebView.NavigationStarting -= OnLoginMessageNavigationStarting;
                LoginMessageWebView.NavigationCompleted -= OnLoginMessageNavigationCompleted;
                if (LoginMessageWebView.CoreWebView2 != null)
                    LoginMessageWebView.CoreWebView2.NewWindowRequested -= OnLoginMessageNewWindowRequested;

                // Stop cancels any navigation still in progress, and a failure here must not
                // prevent the WebView from being disposed below.
                try { LoginMessageWebView.CoreWebView2?.Stop(); } catch { /* ignored */ }
            }

            try { ((System.Windows.Interop.HwndHost)LoginMessageWebView)?.Dispose(); } catch (Exception ex) { Logger?.Warning($"[LoginMessageWebView] WebView2 dispose threw: {ex.Message}"); }

            // Any caller still waiting on the lock gets ObjectDisposedException, which
            // AcquireInitLockAsync turns into a false result.
            _initLock.Dispose();

            GC.SuppressFinalize(this);
        }

        private readonly SemaphoreSlim _initLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Waits for <see cref="_initLock"/> and continues on the dispatcher's context so every
        /// WebView2 call under the lock stays on the UI thread. Returns <c>false</c> if the
        /// panel was disposed while waiting.
        /// </summary>
        private async Task<bool> AcquireInitLockAsync()
        {
            try
            {
                await _initLock.WaitAsync().ConfigureAwait(true);
                return true;
            }
            catch (ObjectDisposedException) { return false; }
        }

        private void ReleaseInitLock()
        {
            // After Dispose the semaphore is gone, so a holder that finishes late skips the
            // release instead of touching the disposed object.
            if (_disposed) return;
            try { _initLock.Release(); }
            catch (ObjectDisposedException) { /* semaphore disposed while caller held the lock — safe to ignore */ }
        }
    }
}
