using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;
using Timer = System.Timers.Timer;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// ViewModel for the WebView authentication page.
/// Handles warpdrive auth flow by displaying a login page in a WebView2 control,
/// JS interop, and detecting the auth callback redirect.
/// </summary>
public partial class WebViewAuthViewModel : NavigationViewModelBase, IDisposable, IShellContentMetadata
{
    internal const string AuthCallbackHost = "skylight.local";
    internal const string AuthCodeParam = "auth_code";

    // 400 ms between info page load checks
    private const int LoadingTimerIntervalMs = 400;

    // 30, 60 and 90 seconds page load check timeouts
    private const long PageLoad30SecTimeout = 30 * 1000;
    private const long PageLoad60SecTimeout = 60 * 1000;
    private const long PageLoad90SecTimeout = 90 * 1000;

    // WebView2 page content retrieval script
    private const string RetrievePageContentScript =
        "if(document.documentElement) { document.documentElement.outerHTML.toString(); } else { '';}";

    // wd_login_page tagname = css_theme
    private const string ThemeTagName = "css_theme";

    // wd_login_page tagname with id="wdc_login_button"
    private const string LoginButtonTagName = "wdc_login_button";

    // wd_smartcard_login_page tagname
    private const string SmartCardLoginButtonTagName = "awsui-button";

    // Operation names for HardBlock/SoftBlock
    private const string HardBlockPageLoadOp = "HardBlockPageLoad";
    private const string HardBlockPageLoad30SecOp = "HardBlockPageLoad30Sec";
    private const string HardBlockPageLoad60SecOp = "HardBlockPageLoad60Sec";
    private const string SoftBlockPageLoad30SecOp = "SoftBlockPageLoad30Sec";
    private const string SoftBlockPageLoad60SecOp = "SoftBlockPageLoad60Sec";

    private HttpClient GetOrCreateHttpClient()
    {
        // The 3 s timeout keeps a slow CSS endpoint from holding up page styling; the client is
        // created lazily and disposed in Dispose.
        return _httpClient ??= new HttpClient { Timeout = TimeSpan.FromSeconds(3) };
    }

    /// <summary>
    /// Style loader that resolves region-specific CSS from the SPRINGBOARD API when a region
    /// code is available, otherwise falls back to bundled local CSS files.
    /// </summary>
    internal WebViewStyleLoader StyleLoader
    {
        get
        {
            if (_styleLoader != null)
            {
                return _styleLoader;
            }

            // The style loader is created once, on first access, from the registration code set at
            // that time; a later _regCode does not change it.
            Region region = RegistrationCodeParser.ResolveRegion(_regCode);

            // Remote CSS needs the light endpoint; the dark endpoint is passed through even when
            // it is empty.
            if (region != null && !string.IsNullOrEmpty(region.SpringboardLightCssEndpoint))
            {
                _logger.Info($"[WebViewAuth] Using remote CSS endpoints: light={region.SpringboardLightCssEndpoint}, dark={region.SpringboardDarkCssEndpoint}");

                _styleLoader = WebViewStyleLoader.CreateWithRemoteUrls(GetOrCreateHttpClient(),
                    region.SpringboardLightCssEndpoint,
                    region.SpringboardDarkCssEndpoint,
                    string.Empty,
                    _logger);
            }
            else
            {
                _logger.Info("[WebViewAuth] No region available, using local CSS files");

                _styleLoader = new WebViewStyleLoader(_logger);
            }

            return _styleLoader;
        }
    }

    /// <summary>
    /// Whether the skeleton shimmer should be visible.
    /// True only when status message is active and there is no load failure.
    /// </summary>
    public bool ShowSkeleton => ShowStatusMessage && !IsLoadFailed;

    /// <summary>
    /// Whether the error message should be visible.
    /// True only when status message is active and there is a load failure.
    /// </summary>
    public bool ShowErrorMessage => ShowStatusMessage && IsLoadFailed;

    private readonly ILocalizationManager _localization;
    private readonly IUrlLauncherService _urlLauncher;
    private readonly ILogger _logger;
    private readonly IRememberedUsernameService _rememberedUsernameService;
    private readonly IMetricsSink _metricsSink;
    private readonly IInternetReachabilityChecker _internetReachabilityChecker;

    private string _regCode = string.Empty;
    private string _metricsUrl = "UNKNOWN";
    private TaskCompletionSource<WebViewAuthResult> _tcs;
    private Stopwatch _pageLoadStopwatch;
    private string _brokerLoginUrl; // current login URL, needed to rebuild the URL when the display language changes
    private readonly ISettingsService _settingsService;
    private bool _disposed;

    // WebView styling
    private HttpClient _httpClient;
    private WebViewStyleLoader _styleLoader;

    // For the page load timeout
    private readonly object _timerLock = new ();
    private int _isPageLoading;
    private Timer _loadingTimer;
    private Stopwatch _pageLoadingTimeout;
    private AuthPageType _pageType;
    private string _wdLoadErrorCode;
    private bool _pageLoadTimeoutEmitted;
    private bool _pageFullyLoaded;

    #region Observable Properties

    /// <summary>
    /// The login URL to display in the WebView.
    /// </summary>
    [ObservableProperty]
    private string _loginUrl = string.Empty;

    /// <summary>
    /// Whether the WebView is currently loading.
    /// </summary>
    [ObservableProperty]
    private bool _isLoading = true;

    /// <summary>
    /// Whether the WebView is visible (triggers crossfade from skeleton to content).
    /// </summary>
    [ObservableProperty]
    private bool _isWebViewVisible;

    /// <summary>
    /// Status message to display during loading (e.g., "Loading login page...").
    /// </summary>
    [ObservableProperty]
    private string _statusMessage = string.Empty;

    /// <summary>
    /// Message displayed at top of login page.
    /// </summary>
    [ObservableProperty]
    private string _loginMessage = string.Empty;

    /// <summary>
    /// Mirrors the CaptureCreds flag of the WarpDrive auth method.
    /// </summary>
    [ObservableProperty]
    private bool _captureCreds;

    /// <summary>
    /// Whether to show the status/loading message. Set to false after page loads.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSkeleton))]
    [NotifyPropertyChangedFor(nameof(ShowErrorMessage))]
    private bool _showStatusMessage = true;

    /// <summary>
    /// Whether the page failed to load (network error or timeout).
    /// Triggers a crossfade from skeleton to error message without hiding the card.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowSkeleton))]
    [NotifyPropertyChangedFor(nameof(ShowErrorMessage))]
    private bool _isLoadFailed;

    /// <summary>
    /// Optional URL to load when user clicks "Forgot password?" link.
    /// When set, the ViewModel launches this URL in the default browser.
    /// </summary>
    [ObservableProperty]
    private string _forgotPasswordUrl;

    public bool ShowHero => true;

    public bool ShowChangeWorkspaceRow => true;

    /// <summary>
    /// Reference to the WebView for JavaScript interop and URI monitoring.
    /// </summary>
    [ObservableProperty]
    private IWebView _view;

    private string _uriUsername;
    private bool _usernameIsReadonly;
    private string _uriMfaCode;

    public event EventHandler DisposalRequested;

    #endregion

    public WebViewAuthViewModel(
        ILocalizationManager localization,
        IUrlLauncherService urlLauncher,
        ILogger logger,
        IRememberedUsernameService rememberedUsernameService,
        IMetricsSink metricsSink,
        IInternetReachabilityChecker internetReachabilityChecker,
        ISettingsService settingsService)
    {
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(urlLauncher, nameof(urlLauncher));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(rememberedUsernameService, nameof(rememberedUsernameService));
        ThrowIf.Argument.IsNull(metricsSink, nameof(metricsSink));
        ThrowIf.Argument.IsNull(internetReachabilityChecker, nameof(internetReachabilityChecker));
        ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));

        _localization = localization;
        _urlLauncher = urlLauncher;
        _logger = logger;
        _rememberedUsernameService = rememberedUsernameService;
        _metricsSink = metricsSink;
        _internetReachabilityChecker = internetReachabilityChecker;
        _settingsService = settingsService;

        StatusMessage = _localization.GetString("WEBVIEW_AUTH_LOADING");
        LoginMessage = _localization.GetString("WEBVIEW_AUTH_DEFAULT_MESSAGE");

        // Weak event handler so a language switch can never keep this VM alive
        // after it is replaced.
        PropertyChangedEventManager.AddHandler(
            _localization, OnLocalizationChanged, string.Empty);
    }

    private void OnLocalizationChanged(object sender, PropertyChangedEventArgs e)
    {
        // The handler is registered for every property, so any localization change reaches this
        // check. It does nothing unless an auth page is live.
        if (_disposed ||
            _brokerLoginUrl == null ||
            (_tcs?.Task.IsCompleted ?? false))
        {
            // Disposed, no auth in progress, or the current attempt already finished —
            // there is no live authentication page to reload.
            return;
        }

        // Refresh the login message in the new language.
        LoginMessage = _localization.GetString("WEBVIEW_AUTH_DEFAULT_MESSAGE");

        // Rebuild the URL with the new locale. Only reload when the locale actually changed
        // to avoid needless reloads.
        string newUrl = AuthUrlLocalizer.WithLocale(_brokerLoginUrl, _localization.Locale);
        // Comparing against the URL now shown stops a change of some other localization property
        // from reloading the page.
        if (string.Equals(newUrl, LoginUrl, StringComparison.Ordinal))
        {
            return;
        }

        _logger.Info("[WebViewAuth] Display language changed to {Locale}; reloading sign-in page",
            _localization.Locale);

        // Show loading state during the reload.
        IsLoading = true;
        IsLoadFailed = false;
        ShowStatusMessage = true;
        StatusMessage = _localization.GetString("WEBVIEW_AUTH_LOADING");
        // Only the NavigationCompleted stopwatch is restarted here; the polling timer and its
        // metrics are left as they are.
        _pageLoadStopwatch = Stopwatch.StartNew();

        // Setting LoginUrl is what makes the view navigate. The one-shot username and MFA
        // injections have already been consumed, so they are not repeated.
        LoginUrl = newUrl;
    }

    /// <inheritdoc/>
    public override async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        // Extract TCS for returning result
        _tcs = (TaskCompletionSource<WebViewAuthResult>)parameters["Tcs"];
        ThrowIf.Argument.IsNull(_tcs, nameof(_tcs));

        BaseAuthenticationMethod authMethod = (BaseAuthenticationMethod)parameters["AuthMethod"];
        _regCode = (string)parameters["RegistrationCode"];

        if (string.IsNullOrWhiteSpace(_regCode))
        {
            string regCodeError = "Registration code is null or empty";

            _logger.Error("[WebViewAuth] {Error}", regCodeError);
            _tcs?.TrySetException(new InvalidOperationException(regCodeError));
            return;
        }

        // This view only handles warpdrive.
        if (authMethod is not WarpDriveAuthenticationMethod warpdriveAuthMethod)
        {
            string routingError = "Unexpected auth method type routed to WebView: " + authMethod.GetType().Name;

            _logger.Error("[WebViewAuth] {Error}", routingError);
            _tcs?.TrySetException(new InvalidOperationException(routingError));
            return;
        }

        string url = warpdriveAuthMethod.Url;
        this.CaptureCreds = warpdriveAuthMethod.CaptureCreds;

        _logger.Info("[WebViewAuth] Auth type: WarpDrive, CaptureCreds={CaptureCreds}", CaptureCreds);

        if (string.IsNullOrWhiteSpace(url))
        {
            _logger.Error("[WebViewAuth] No login URL available on auth method");
            _tcs?.TrySetException(new InvalidOperationException("WarpDrive auth method has no login URL"));
            return;
        }

        // Append the locale so the hosted UI resolves its display language.
        _brokerLoginUrl = url;
        string localizedLoginUrl = AuthUrlLocalizer.WithLocale(url, _localization.Locale);
        LoginUrl = localizedLoginUrl;

        // Start page load tracking BEFORE WebView2 navigates
        _pageLoadStopwatch = Stopwatch.StartNew();
        // Tracking starts after LoginUrl is set but before the view's NavigationCompleted, so the
        // page-load time includes navigation.
        StartPageLoadTracking(localizedLoginUrl);

        // Extract login config from navigation parameters
        if (parameters.TryGetValue("ForgotPasswordUrl", out object forgotPasswordUrlObj) &&
            forgotPasswordUrlObj is string forgotPasswordUrl)
        {
            ForgotPasswordUrl = forgotPasswordUrl;
            _logger.Info("[WebViewAuth] Forgot password link override configured, will intercept clicks");
        }

        // URI-launched username takes precedence; it is injected as JavaScript after
        // NavigationCompleted. If absent, fall back to the broker-supplied username,
        // which is made readonly on the page.
        if (parameters.TryGetValue("UriUsername", out object uriUsername) &&
            uriUsername is string uriUsernameStr &&
            !string.IsNullOrWhiteSpace(uriUsernameStr))
        {
            _uriUsername = uriUsernameStr;
            _usernameIsReadonly = false;
            _logger.Info("[WebViewAuth] URI-launched username queued for injection");
        }
        else if (!string.IsNullOrWhiteSpace(warpdriveAuthMethod.Username))
        {
            _uriUsername = warpdriveAuthMethod.Username;
            _usernameIsReadonly = true;
            _logger.Info("[WebViewAuth] Broker-supplied username queued for injection (readonly)");
        }

        // URI-launched MFA code. Only set when the launch link included an MFA code.
        if (parameters.TryGetValue("UriMfaCode", out object uriMfaCode) &&
            uriMfaCode is string uriMfaCodeStr &&
            !string.IsNullOrWhiteSpace(uriMfaCodeStr))
        {
            _uriMfaCode = uriMfaCodeStr;
            _logger.Info("[WebViewAuth] URI-launched MFA code queued for injection");
        }

        // Carry the previous step's failure into this page.
        if (parameters.TryGetValue("Error", out object errorMsgObj) &&
            errorMsgObj is string errorMsg)
        {
            // An error carried from the previous step shows the failure state at once. Tracking
            // has already started, so a later successful load clears it in OnPageLoaded.
            StatusMessage = errorMsg;
            IsLoadFailed = true;
            _logger.Info("[WebViewAuth] Displaying error from previous step: {Error}", errorMsg);
        }

        _logger.Info("[WebViewAuth] Navigated to auth page, URL length: {UrlLength}", LoginUrl.Length);
    }

    /// <inheritdoc/>
    public override Task OnNavigatedFrom()
    {
        // No cleanup needed on navigation away
        return Task.CompletedTask;
    }

    /// <summary>
    /// Determines the WebView proxy arguments based on user settings.
    /// This method should be called by the View before WebView navigation begins.
    /// </summary>
    public string GetWebViewProxyArguments()
    {
        SettingsModel settings = _settingsService.Settings;

        switch (settings.ProxyMode)
        {
            case ProxyMode.None:
                _logger.Info("[WebViewAuth] WebView2 using direct connection (no proxy)");
                return "--proxy-server=\"direct://\"";

            case ProxyMode.Custom:
                // The address and port are joined as given, with no validation; an empty address
                // yields ":port".
                string proxyAddress = $"{settings.CustomProxyAddress}:{settings.CustomProxyPort}";
                _logger.Info("[WebViewAuth] WebView2 using custom proxy: {ProxyAddress}", proxyAddress);
                return $"--proxy-server={proxyAddress}";

            case ProxyMode.OperatingSystem:
            default:
                _logger.Info("[WebViewAuth] WebView2 using system proxy settings");

                // Uses system proxy settings automatically
                return null;
        }
    }

    /// <summary>
    /// Registers the WebView control with this ViewModel.
    /// </summary>
    /// <param name="view">The WebView control implementing IWebView.</param>
    public void SetView(IWebView view)
    {
        ThrowIf.Argument.IsNull(view, nameof(view));
        _view = view;
        _logger.Info("[WebViewAuth] View registered with ViewModel");
    }

    /// <summary>
    /// Checks if a URI is the authentication callback.
    /// </summary>
    public bool IsAuthenticationCallback(Uri uri)
    {
        // Only the host is compared, so any scheme, path or port on the callback host counts as
        // the callback.
        return uri.Host.Equals(AuthCallbackHost, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Processes the authentication callback URI and extracts the auth_code.
    /// Returns a WebViewAuthResult via the TCS.
    /// </summary>
    public async Task OnAuthenticationCallback(Uri callbackUri)
    {
        ThrowIf.Argument.IsNull(callbackUri, nameof(callbackUri));

        // Parse auth_code from query string
        NameValueCollection queryParams = HttpUtility.ParseQueryString(callbackUri.Query);
        // ParseQueryString URL-decodes the value; when the key appears more than once, the indexer
        // returns the values joined by commas.
        string authCode = queryParams[AuthCodeParam];

        if (string.IsNullOrEmpty(authCode))
        {
            _logger.Error("[WebViewAuth] Auth callback missing auth_code parameter");
            _tcs?.TrySetException(new InvalidOperationException("Authentication callback missing auth_code parameter"));
            return;
        }

        _logger.Info("[WebViewAuth] Auth callback received, auth_code length: {Length}", authCode.Length);

        // Get username from WebView page before returning from this method
        // This ensures we can still call JavaScript on the WebView
        string userName = "";
        if (_view != null)
        {
            try
            {
                userName = await _view.ExecuteScriptAsync(
                    "{var username_element = document.getElementById('wdc_username'); if (username_element) { username_element.value } else { '' }}");

                _logger.Info("[WebViewAuth] Username retrieved successfully via JavaScript");
            }
            catch (Exception ex)
            {
                _logger.Error("[WebViewAuth] Failed to retrieve username via JavaScript: {Error}", ex.Message);
            }
        }
        else
        {
            _logger.Warning("[WebViewAuth] Username cannot be collected since _view is null.");
        }

        // The auth success metric is named by the page type classified at the last tracking start.
        string pageLoadSuccessOp = _pageType == AuthPageType.UnifiedSignIn ? "UnifiedSignInUserAuth" : "WdUserAuth";
        _metricsSink.Record(pageLoadSuccessOp, "Success", 1.0);
        _logger.Info("[WebViewAuth] Emitted {Operation} Success", pageLoadSuccessOp);

        IsWebViewVisible = false;
        IsLoading = false;

        // Set result and complete
        _tcs?.TrySetResult(new WebViewAuthResult(authCode, userName, UsedSmartCardCertificate));
    }

    /// <summary>
    /// Whether a smart card certificate was selected during this attempt.
    /// <see cref="WebViewAuthResult"/> carries it to the workflow.
    /// </summary>
    internal bool UsedSmartCardCertificate { get; private set; }

    internal void NotifySmartCardCertificateSelected()
    {
        UsedSmartCardCertificate = true;
    }

    /// <summary>
    /// Called when the WebView page finishes loading.
    /// OK to interact with the login page at this point.
    /// </summary>
    public void OnPageLoaded()
    {
        // When no load has been started, the time is 0 and Stop is skipped.
        long loadTimeMs = _pageLoadStopwatch?.ElapsedMilliseconds ?? 0;
        _pageLoadStopwatch?.Stop();

        _logger.Info("[WebViewAuth] NavigationCompleted fired in {LoadTimeMs}ms", loadTimeMs);

        IsLoading = false;
        ShowStatusMessage = false;
        IsLoadFailed = false;
        IsWebViewVisible = true;
    }

    /// <summary>
    /// Emits the page-load success metric (once) stops timers, and updates state.
    /// Called from the timer callback when HasPageFullyLoaded is detected.
    /// </summary>
    private void EmitPageLoadSuccess(long elapsedMs)
    {
        lock (_timerLock)
        {
            // Only the first caller records success; the timer callback and a re-armed tick can
            // both reach this point.
            if (_pageFullyLoaded)
            {
                return;
            }

            _pageFullyLoaded = true;
        }

        // Called outside the lock; StopLoadingTimer takes the same lock itself.
        StopLoadingTimer();

        Dictionary<string, string> dims = BuildPageLoadDimensions(reason: null, url: _metricsUrl, urlLoadTime: elapsedMs);

        _metricsSink.Record(GetPageLoadOperation(), "Success", 1.0, dims);
        _logger.Info("[WebViewAuth] Page load success: {Operation}, time={Ms}ms", GetPageLoadOperation(), elapsedMs);
    }

    /// <summary>
    /// Emits Error=0/Fault=1 when reachable (WD issue), Error=1/Fault=0 when not (client network issue).
    /// </summary>
    private void EmitErrorOrFault(string operation, bool isReachable, Dictionary<string, string> dims)
    {
        if (isReachable)
        {
            // WD is at fault — internet works but page didn't load
            _metricsSink.Record(operation, "Error", 0.0, dims);
            _metricsSink.Record(operation, "Fault", 1.0, dims);
        }
        else
        {
            // Client network issue — don't blame WD
            _metricsSink.Record(operation, "Error", 1.0, dims);
            _metricsSink.Record(operation, "Fault", 0.0, dims);
        }
    }

    /// <summary>
    /// Called when the page fails to load.
    /// Shows the error and signals failure via TCS.
    /// </summary>
    public void OnPageLoadFailed(string errorMessage)
    {
        _pageLoadStopwatch?.Stop();
        _wdLoadErrorCode = errorMessage;

        _logger.Error("[WebViewAuth] Login page failed to load: {Error}", errorMessage);

        IsLoading = false;
        ShowStatusMessage = true;
        IsLoadFailed = true;
        StatusMessage = _localization.GetString("WEBVIEW_AUTH_LOAD_FAILED");

        // A navigation failure ends the attempt at once, but the polling timer keeps running, and
        // its later timeout metrics use this error code as their reason.
        _tcs?.TrySetException(new SignInPageLoadException($"Login page failed to load: {errorMessage}"));
    }

    /// <summary>
    /// Returns JavaScript to execute after WebView navigation completes (username, MFA code, focus).
    /// </summary>
    public List<string> GetPendingJavaScriptInjections()
    {
        List<string> scripts = new List<string>();

        // Auto-populate username if available from URI or broker
        if (!string.IsNullOrEmpty(_uriUsername))
        {
            string usernameScript = WebViewScriptInjector.BuildUsernameInjectionScript(_uriUsername);
            if (!string.IsNullOrEmpty(usernameScript))
            {
                scripts.Add(usernameScript);
                _logger.Info("[WebViewAuth] Queued username injection for WarpDrive login page");
            }

            // Broker-supplied identity — make the username input readonly
            // and hide the "Not you?" button.
            if (_usernameIsReadonly)
            {
                scripts.Add(WebViewScriptInjector.BuildUsernameReadonlyScript());
                _logger.Info("[WebViewAuth] Queued username readonly injection (broker-supplied identity)");

                scripts.Add(WebViewScriptInjector.BuildNotYouButtonHiddenScript());
                _logger.Info("[WebViewAuth] Queued not-you button hide injection (broker-supplied identity)");
            }
            // Cleared after queuing so that a reload does not refill the field or reapply the
            // readonly lock.
            _uriUsername = null;
        }

        // Auto-populate MFA code if launched with one.
        if (!string.IsNullOrEmpty(_uriMfaCode))
        {
            string mfaScript = WebViewScriptInjector.BuildMfaCodeInjectionScript(_uriMfaCode);
            if (!string.IsNullOrEmpty(mfaScript))
            {
                scripts.Add(mfaScript);
                _logger.Info("[WebViewAuth] Queued MFA code injection for WarpDrive login page");
            }
            _uriMfaCode = null; // One-shot: don't re-inject on page reloads.
        }

        // Auto-focus the first visible input.
        scripts.Add(WebViewScriptInjector.BuildAutoFocusScript());

        return scripts;
    }

    /// <summary>
    /// Handles the "Forgot password?" link click.
    /// If a custom URL is configured, launches it in the default browser.
    /// Otherwise, logs a warning.
    /// </summary>
    public void OnForgotPasswordLinkClicked()
    {
        if (string.IsNullOrWhiteSpace(ForgotPasswordUrl))
        {
            _logger.Warning("[WebViewAuth] Forgot password link clicked but no URL configured");
            return;
        }

        _logger.Info("[WebViewAuth] Launching forgot password link externally");
        // Only https and mailto links are opened; other schemes are refused by the launcher.
        if (!_urlLauncher.TryOpenUrl(ForgotPasswordUrl, UrlScheme.Https, UrlScheme.Mailto))
        {
            _logger.Warning("[WebViewAuth] Failed to launch forgot password URL");
        }
    }

    #region Commands

    /// <summary>
    /// Cancels the authentication flow.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        _logger.Info("[WebViewAuth] User cancelled authentication");
        _tcs?.TrySetCanceled();
    }

    #endregion

    /// <summary>
    /// Cleans up timers and HTTP client resources.
    /// </summary>
    public void Dispose()
    {
        // Set first so that a localization event racing with disposal does nothing.
        _disposed = true;
        PropertyChangedEventManager.RemoveHandler(
            _localization, OnLocalizationChanged, string.Empty);
        StopLoadingTimer();

        // StyleLoader may hold this client, so it must not be used after Dispose.
        _httpClient?.Dispose();
        _httpClient = null;

        if (DisposalRequested != null)
        {
            DisposalRequested(this, EventArgs.Empty);
            // Cleared after raising so subscribers are notified once, even if Dispose is called
            // again.
            DisposalRequested = null;
        }
    }

    /// <summary>
    /// Restarts the page load timer and metrics when the page is reused.
    /// </summary>
    internal void RestartPageLoadTracking(string newUrl)
    {
        _logger.Info("[WebViewAuth] Restarting page load tracking for: {Host}", AuthUrlClassifier.GetUrlHost(newUrl));

        IsLoading = true;
        IsLoadFailed = false;
        ShowStatusMessage = true;

        StartPageLoadTracking(newUrl);
    }

    /// <summary>
    /// Starts the page load timing tracker.
    /// </summary>
    private void StartPageLoadTracking(string url)
    {
        // Any earlier timer is torn down first, so a restart never leaves two timers polling into
        // the same state.
        StopLoadingTimer();

        lock (_timerLock)
        {
            _pageType = AuthUrlClassifier.Classify(url);
            _metricsUrl = AuthUrlClassifier.GetUrlHost(url);
            _wdLoadErrorCode = null;
            _pageLoadTimeoutEmitted = false;
            _pageFullyLoaded = false;

            // The timeout stopwatch is separate from _pageLoadStopwatch, so the 30/60/90 s
            // thresholds count from the start of this tracking run, not from when the first
            // navigation began.
            _pageLoadingTimeout = Stopwatch.StartNew();
            _loadingTimer = new Timer(LoadingTimerIntervalMs);
            // AutoReset is false so the next tick is scheduled only after an async DOM probe
            // finishes, and a slow ExecuteScriptAsync never leads to overlapping probes.
            _loadingTimer.AutoReset = false; // One-shot timer — re-arm via Start() after completion
            _loadingTimer.Elapsed += OnLoadingTimerElapsed;
            _loadingTimer.Start();
        }

        // Mark the timer as armed so the next callback runs its check.
        Interlocked.Exchange(ref _isPageLoading, 1);

        _logger.Info("[WebViewAuth] Page load tracking started: type={PageType}, host={Host}", _pageType, _metricsUrl);
    }

    /// <summary>
    /// Stops the loading timer and its associated resources.
    /// </summary>
    private void StopLoadingTimer()
    {
        lock (_timerLock)
        {
            _pageLoadingTimeout?.Stop();

            if (_loadingTimer != null)
            {
                _loadingTimer.Stop();
                _loadingTimer.Elapsed -= OnLoadingTimerElapsed;
                _loadingTimer.Dispose();
                _loadingTimer = null;
            }
        }
    }

    /// <summary>
    /// Timer callback that probes the DOM to detect if the auth page has finished loading.
    /// After 30s a timeout metric is emitted once; if the internet is not reachable the page is given up.
    /// HardBlock/SoftBlock/UnifiedSignIn pages give up after 60s, all pages after 90s.
    /// When the page is given up, the timer stops and the timeout error is shown.
    /// </summary>
    private async void OnLoadingTimerElapsed(object sender, ElapsedEventArgs e)
    {
        // Only one callback at a time: 1 means the timer is armed and this invocation owns it.
        if (Interlocked.Exchange(ref _isPageLoading, 0) != 1)
        {
            return;
        }

        Stopwatch localStopwatch;
        AuthPageType pageType;
        string url;

        lock (_timerLock)
        {
            // The page already loaded or the page load tracking was stopped — nothing to check.
            if (_pageFullyLoaded || _pageLoadingTimeout == null)
            {
                // Restores the armed flag before leaving, so a later StartPageLoadTracking or
                // re-arm still finds it set to 1.
                Interlocked.Exchange(ref _isPageLoading, 1);
                return;
            }

            localStopwatch = _pageLoadingTimeout;
            pageType = _pageType;
            url = _metricsUrl;
        }

        try
        {
            // The page HTML is fetched before the timeout checks, but it is only inspected after
            // them, so a page that renders just past a threshold still records the timeout before
            // the success.
            string html = await RetrievePageContentAsync().ConfigureAwait(false);

            if (localStopwatch.ElapsedMilliseconds > PageLoad30SecTimeout)
            {
                // Stays true while the page may still load.
                bool keepWaiting = true;

                if (!_pageLoadTimeoutEmitted)
                {
                    bool isReachableAt30 = await IsInternetReachable(pageType, url).ConfigureAwait(false);

                    // Re-checked after the reachability await: the flag may have been set by
                    // EmitPageLoadSuccess while this callback was waiting, and a timeout must not
                    // be reported for a page that has already loaded.
                    if (_pageFullyLoaded)
                    {
                        return;
                    }

                    // A navigation error code from OnPageLoadFailed takes priority over the
                    // reachability guess as the reason dimension.
                    string reason = _wdLoadErrorCode ??
                        (isReachableAt30 ? "UNKNOWN_TIMEOUT" : "NETWORK_TMEOUT");

                    Dictionary<string, string> dims = BuildPageLoadDimensions(reason: reason, url: url, urlLoadTime: null);

                    EmitErrorOrFault(GetPageLoad30SecOperation(pageType), isReachableAt30, dims);

                    _logger.Warning("[WebViewAuth] 30s page load timeout: {Operation}, reason={Reason}",
                        GetPageLoad30SecOperation(pageType), reason);

                    if (!isReachableAt30)
                    {
                        // No internet — give up on the page.
                        keepWaiting = false;
                    }

                    // Set after the metric, so the 30s timeout is reported once per tracking run;
                    // StartPageLoadTracking clears it for each new URL.
                    _pageLoadTimeoutEmitted = true;
                }

                // HardBlock/SoftBlock/UnifiedSignIn: final timeout at 60s
                if (UsesShortTimeout(pageType) && localStopwatch.ElapsedMilliseconds > PageLoad60SecTimeout)
                {
                    bool isReachableAt60 = await IsInternetReachable(pageType, url).ConfigureAwait(false);

                    if (_pageFullyLoaded)
                    {
                        return;
                    }

                    Dictionary<string, string> dims = BuildPageLoadDimensions(
                        reason: _wdLoadErrorCode ?? (isReachableAt60 ? "UNKNOWN_TIMEOUT" : "NETWORK_TMEOUT"),
                        url: url, urlLoadTime: null);

                    EmitErrorOrFault(GetPageLoad60SecOperation(pageType), isReachableAt60, dims);

                    _logger.Error("[WebViewAuth] 60s page load timeout (final): {Operation}",
                        GetPageLoad60SecOperation(pageType));

                    keepWaiting = false;
                }

                // Final catch-all timeout: 90s
                if (localStopwatch.ElapsedMilliseconds > PageLoad90SecTimeout)
                {
                    bool isReachableAtEnd = await IsInternetReachable(pageType, url).ConfigureAwait(false);

                    if (_pageFullyLoaded)
                    {
                        return;
                    }

                    Dictionary<string, string> dims = BuildPageLoadDimensions(
                        reason: _wdLoadErrorCode ?? (isReachableAtEnd ? "UNKNOWN_TIMEOUT" : "NETWORK_TMEOUT"),
                        url: url, urlLoadTime: null);

                    EmitErrorOrFault(GetPageLoadOperation(pageType), isReachableAtEnd, dims);

                    _logger.Error("[WebViewAuth] 90s page load timeout (final): {Operation}",
                        GetPageLoadOperation(pageType));

                    keepWaiting = false;
                }

                // keepWaiting stays true only when the 30s check found the internet reachable and
                // no final threshold has passed; in that case the DOM probe below still runs on
                // this tick.
                if (!keepWaiting)
                {
                    // The timer is stopped before the error is shown, so no later tick can record
                    // success over the timeout or show it twice.
                    StopLoadingTimer();
                    _logger.Error("[WebViewAuth] Loading page failed (timeout): {Ms} ms",
                        localStopwatch.ElapsedMilliseconds);
                    ShowTimeoutError();
                    return;
                }
            }

            // Check if the login UI has rendered
            if (HasPageFullyLoaded(html))
            {
                EmitPageLoadSuccess(localStopwatch.ElapsedMilliseconds);
                return;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("[WebViewAuth] Loading timer callback error: {Error}", ex.Message);
        }

        // Re-arm the one-shot timer for the next check.
        Interlocked.Exchange(ref _isPageLoading, 1);
        lock (_timerLock)
        {
            // Checked under the lock so a success recorded by another path does not restart
            // polling.
            if (!_pageFullyLoaded)
            {
                _loadingTimer?.Start();
            }
        }
    }

    /// <summary>
    /// Checks internet reachability and emits a network error metric when it is not reachable.
    /// </summary>
    private async Task<bool> IsInternetReachable(AuthPageType pageType, string url)
    {
        // Each call to this method can record its own network-error metric, so an unreachable page
        // records one at 30 s and again at 60 s or 90 s.
        InternetReachabilityResult result = await _internetReachabilityChecker.CheckAsync(_regCode).ConfigureAwait(false);
        if (result.IsReachable)
        {
            return true;
        }

        // Emit structured NetworkError with an indicator for support triage.
        Dictionary<string, string> dims = new Dictionary<string, string>
        {
            ["Reason"] = result.Reason ?? "NO_INTERNET",
            ["Url"] = url,
            ["InternetIndicatorUrl"] = result.InternetIndicatorUrl,
        };
        string netOp = pageType == AuthPageType.UnifiedSignIn ? "UnifiedSignInPageLoadNetworkError" : "WdPageLoadNetworkError";
        // The page-load operation is the metric name and the network-error name is the metric
        // field, such as WdPageLoad / WdPageLoadNetworkError.
        _metricsSink.Record(GetPageLoadOperation(pageType), netOp, 1.0, dims);
        _logger.Warning("[WebViewAuth] Network error: {Reason}, endpoint={Endpoint}",
            result.Reason, result.InternetIndicatorUrl);

        return false;
    }

    /// <summary>
    /// Retrieves the outer HTML of the current WebView page.
    /// </summary>
    private async Task<string> RetrievePageContentAsync()
    {
        if (_view == null)
        {
            return string.Empty;
        }

        try
        {
            string result = await _view.ExecuteScriptAsync(RetrievePageContentScript).ConfigureAwait(false);
            return result ?? string.Empty;
        }
        catch (Exception ex)
        {
            _logger.Debug("[WebViewAuth] RetrievePageContent failed: {Error}", ex.Message);
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks if the WebView has rendered one of the specific login pages via DOM/outerHTML probe.
    /// </summary>
    private static bool HasPageFullyLoaded(string outerHtml)
    {
        if (string.IsNullOrWhiteSpace(outerHtml))
        {
            return false;
        }

        // The probe is a plain substring match on the serialized HTML, so the markers also count
        // when they appear in text or attributes.
        return PageHasUsernameLoginDOM(outerHtml) || PageHasSmartCardLoginDOM(outerHtml);
    }

    /// <summary>
    /// Checks if the outer HTML contains "css_theme" and "wdc_login_button".
    /// </summary>
    private static bool PageHasUsernameLoginDOM(string outerHtml)
    {
        return outerHtml.Contains(ThemeTagName) &&
               outerHtml.Contains(LoginButtonTagName);
    }

    /// <summary>
    /// Checks if the outer HTML contains tagname "awsui-button".
    /// </summary>
    private static bool PageHasSmartCardLoginDOM(string outerHtml)
    {
        return outerHtml.Contains(SmartCardLoginButtonTagName);
    }

    /// <summary>
    /// Shows the error message to the user with crossfade from skeleton to error text.
    /// The WebView is NOT cleaned up — the error message
    /// appears within the same card area, preserving layout stability.
    /// </summary>
    private void ShowTimeoutError()
    {
        IsLoading = false;
        ShowStatusMessage = true;
        IsLoadFailed = true;
        StatusMessage = _localization.GetString("WEBVIEW_AUTH_LOAD_FAILED");
    }

    /// <summary>
    /// Returns true for page types that use the 60s final timeout
    /// (HardBlock, SoftBlock, UnifiedSignIn). Other types use the 90s final timeout.
    /// </summary>
    private static bool UsesShortTimeout(AuthPageType pageType)
    {
        return pageType == AuthPageType.HardBlock ||
               pageType == AuthPageType.SoftBlock ||
               pageType == AuthPageType.UnifiedSignIn;
    }

    /// <summary>
    /// Returns the canonical page-load operation name for the current page type.
    /// </summary>
    private string GetPageLoadOperation()
    {
        return GetPageLoadOperation(_pageType);
    }

    /// <summary>
    /// Returns the canonical operation name for a specific page type.
    /// </summary>
    private static string GetPageLoadOperation(AuthPageType pageType)
    {
        switch (pageType)
        {
            case AuthPageType.HardBlock:
                return HardBlockPageLoadOp;
            case AuthPageType.SoftBlock:
                return "SoftBlockPageLoad";
            case AuthPageType.UnifiedSignIn:
                return "UnifiedSignInPageLoad";
            default:
                return "WdPageLoad";
        }
    }

    private static string GetPageLoad30SecOperation(AuthPageType pageType)
    {
        switch (pageType)
        {
            case AuthPageType.HardBlock:
                return HardBlockPageLoad30SecOp;
            case AuthPageType.SoftBlock:
                return SoftBlockPageLoad30SecOp;
            case AuthPageType.UnifiedSignIn:
                return "UnifiedSignInPageLoad30Sec";
            default:
                return "WdPageLoadTimout30Sec";
        }
    }

    private static string GetPageLoad60SecOperation(AuthPageType pageType)
    {
        switch (pageType)
        {
            case AuthPageType.HardBlock:
                return HardBlockPageLoad60SecOp;
            case AuthPageType.SoftBlock:
                return SoftBlockPageLoad60SecOp;
            case AuthPageType.UnifiedSignIn:
                return "UnifiedSignInPageLoad60Sec";
            default:
                // For a default page type the 60s branch in the timer never runs, so this name is
                // not reached from there.
                return "WdPageLoadTimout90Sec";
        }
    }

    /// <summary>
    /// Builds a dimensions dictionary for page load metrics.
    /// </summary>
    private static Dictionary<string, string> BuildPageLoadDimensions(
        string reason,
        string url,
        long? urlLoadTime = null)
    {
        Dictionary<string, string> dimensions = new Dictionary<string, string>();
        // Empty values are left out rather than recorded as empty dimensions.
        if (!string.IsNullOrWhiteSpace(reason)) dimensions["Reason"] = reason;
        if (!string.IsNullOrWhiteSpace(url)) dimensions["Url"] = url;
        if (urlLoadTime.HasValue)
            dimensions["UrlLoadTime"] = urlLoadTime.Value.ToString("D", CultureInfo.InvariantCulture) + " ms";
        return dimensions;
    }
}
