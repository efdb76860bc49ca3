/*
 * Hosts an embedded browser control that runs from a browser runtime bundled next to the
 * executable, and adds helpers for navigation, script evaluation, cookies, client certificates,
 * permission prompts and script-to-host messages. InitializeAsync must finish before the other
 * helpers run: it builds an environment with proxy arguments, retries once on failure, reports
 * metrics, and sets the flag that EnsureInitialized checks. When initialization completes, the
 * completion handler copies the caller's settings into the browser and wires the request handlers.
 * Static state is shared across instances: a dispose-time table keyed by setting group name makes
 * a new control wait up to two seconds after a same-named control was disposed. A one-time flag
 * limits certain logging and the cookie wipe to the first successful initialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using WorkSpacesClient.Common.Constants;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Infrastructure.ExceptionHandler;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.UseCases.CommonGateways.HttpClientWorker;

namespace WorkSpacesClient.Windows.UI.WebControl
{
    /// <summary>
    /// Each instance has one lifetime: construct it, call InitializeAsync once, use it, then
    /// dispose it, which records the dispose time that a later instance with the same group name
    /// waits on.
    /// </summary>
    public class ExtendedWebView2 : WebView2, IExtendedWebView2
    {
        /// <summary>
        /// Folder name joined to the running executable's directory to locate the bundled runtime;
        /// both the version probe and environment creation use that path.
        /// </summary>
        private const string WebView2RuntimeSubFolder = "WebView2";
        
        /// <summary>
        /// Shared by every instance in the process; it stays true until the first successful
        /// initialization clears it through IsFirstInitialize.
        /// </summary>
        private static readonly object _firstInitializeLock = new object();
        private static bool _firstInitialize = true;
        
        /// <summary>
        /// Keyed by the trimmed setting group name. Dispose adds an entry, and the next
        /// InitializeAsync for that name waits out the rest of the window and then removes it.
        /// </summary>
        private static readonly Dictionary<string, DateTime> WebView2DisposedLookup = new Dictionary<string, DateTime>();
        private static readonly TimeSpan MaxWaitingTimeForDisposeWebView2 = TimeSpan.FromSeconds(2); 
        
        /// <summary>
        /// Counts total attempts, not retries: one first try plus one retry.
        /// </summary>
        private static readonly int MaxInitializationTryCount = 2;
        /// <summary>
        /// Used whole for Task.Delay; the log prints only its Seconds component.
        /// </summary>
        private static readonly TimeSpan MaxWaitingTimeForInitWebView2Retry = TimeSpan.FromSeconds(5); 
        
        /// <summary>
        /// Set only after InitializeAsync fully succeeds, and cleared by Dispose; every public
        /// helper that touches the browser checks it through EnsureInitialized.
        /// </summary>
        private bool _initialized;
        private ExtendedWebView2Settings _settings;
        private CoreWebView2Environment _webViewEnv;
        /// <summary>
        /// Filled by SetupJavaScriptCallback, run in order of registration for each posted message,
        /// and emptied on dispose.
        /// </summary>
        private readonly List<Action<string>> _callbackActions = new List<Action<string>>();

        /// <summary>
        /// Probes the bundled runtime folder each time it is read; no result is cached.
        /// </summary>
        public bool IsInstalled => IsWebView2Installed();
        public bool IsWebViewCoreInitialized => _initialized;
        /// <summary>
        /// Script path that pages call to reach the host; it resolves only when
        /// AreHostObjectsAllowed caused the completion handler to register JsCallbackObject.
        /// </summary>
        public string JsNativeCallFunction => "window.chrome.webview.hostObjects.JsCallbackObject.PostMessage";

        /// <summary>
        /// Subscribing here ensures the completion handler is attached before InitializeAsync calls
        /// EnsureCoreWebView2Async.
        /// </summary>
        public ExtendedWebView2()
        {
            CoreWebView2InitializationCompleted += ExtendedWebView2_CoreWebView2InitializationCompleted;
        }

        /// <summary>
        /// Checks its inputs, waits out any recent dispose of a same-named control, then tries
        /// environment creation plus core initialization up to twice. It emits a success or failure
        /// metric and throws the last attempt's converted exception on failure.
        /// </summary>
        public async Task InitializeAsync(ExtendedWebView2Settings settings)
        {
            if (settings == null)
            {
                throw new WorkspacesClientException(ErrorCode.EXTENDED_WEB_BROWSER_ENVIRONMENT_CREATION_FAILURE, "ExtendedWebView2Settings is null");
            }

            // Stored before the install check so that CreateWebView2Environment and the completion
            // handler can read the proxy and browser settings during the attempts below.
            _settings = settings;
            
            if (!IsInstalled) 
            {
                // Reports zero attempts because no environment creation was tried.
                EmitWebView2InitializationErrorMetric(GetSettingGroupName(settings), "WebView2NotInstalled", 0);
                throw new WorkspacesClientException(ErrorCode.EXTENDED_WEB_BROWSER_RUNTIME_NOT_INSTALLED);
            }
            
            // Guards against a second initialization of the same control; Dispose clears the flag
            // again.
            if (_initialized)
            {
                throw new WorkspacesClientException(ErrorCode.EXTENDED_WEB_BROWSER_ENVIRONMENT_CREATION_FAILURE, "WebView2 control already initialized.");
            }
            
            string browserExeFolder = GetBrowserExecutableFolder();
            string version = GetWebView2Version();
            string userDataFolder = _settings.UserDataFolder;
            
            // Read without the lock. It only gates a debug line, which is logged until the first
            // successful initialization clears the flag.
            if (_firstInitialize)
            {
                Log.Debug($"Initializing WebView2 (version: {version}, browserExeFolder: {browserExeFolder}, userDataFolder: {userDataFolder})");
            }
            
            string settingsGroupName = GetSettingGroupName(_settings);
            // Example: a same-named control disposed 500 ms ago gives 1500 ms here; one disposed 3
            // s ago gives 0 and skips the sleep.
            int waitForWebView2Timeout = CalculateWebView2InitializeTimeoutInMillis(settingsGroupName);
            if (waitForWebView2Timeout > 0)
            {
                Log.Debug($"WebView2[{settingsGroupName}] waits for {waitForWebView2Timeout} milli seconds for previous webview2 control to be finalized");
                // Blocks the calling thread synchronously, before the first await, instead of
                // yielding.
                Thread.Sleep(waitForWebView2Timeout);
            }

            // Consumes the dispose record, so later initializations under this name are not
            // delayed by the same old dispose.
            if (WebView2DisposedLookup.ContainsKey(settingsGroupName))
            {
                WebView2DisposedLookup.Remove(settingsGroupName);
            }

            // Collects one line per failed attempt; the whole text becomes the error-reason
            // dimension of the failure metric.
            StringBuilder errorReasons = new StringBuilder();
            WorkspacesClientException webView2Exception = null;
            
            int tryCounter = 1;
            while (tryCounter <= MaxInitializationTryCount)
            {
                try
                {
                    // A fresh environment is built on every attempt, so a retry does not reuse a
                    // failed one.
                    _webViewEnv = await CreateWebView2Environment(browserExeFolder, userDataFolder)
                        .ConfigureAwait(true);
                    
                    await EnsureCoreWebView2Async(_webViewEnv).ConfigureAwait(true);

                    // Clears any failure from an earlier attempt, so a success on the retry does
                    // not throw below.
                    webView2Exception = null;
                    break;
                }
                catch (Exception e)
                {
                    Log.Error("WebView initialization failed (componentName: {0}, tryNumber: {1}).", settingsGroupName, tryCounter, e);
                    errorReasons.AppendLine($"TryNumber: {tryCounter},  ExceptionMessage: {e.Message}");
                    
                    // An "Operation aborted" message, or an InvalidOperationException or
                    // ObjectDisposedException, ends the loop at once; any other exception gets the
                    // retry.
                    webView2Exception = ConvertWebView2InitializationException(e);
                    if (webView2Exception.ErrorCode == ErrorCode.EXTENDED_WEB_BROWSER_OPERATION_ABORTED || 
                        !IsWebView2InitializationExceptionRetriable(e))
                    {
                        break;
                    }
                    
                    // The delay is skipped after the final attempt, so a double failure waits 5
                    // seconds in total rather than 10.
                    if (tryCounter < MaxInitializationTryCount)
                    {
                        Log.Info("Waiting for {0} seconds before retrying to initialize the Webview2 {1} component", MaxWaitingTimeForInitWebView2Retry.Seconds, settingsGroupName);
                        await Task.Delay(MaxWaitingTimeForInitWebView2Retry).ConfigureAwait(true);
                    }
                }

                tryCounter++;
            }
            
            // A break leaves the counter at the attempt number that ended the loop, while running
            // out of attempts leaves it at 3. Clamping to 2 makes the metric report attempts
            // actually made, e.g. two retriable failures give 3, which becomes 2.
            tryCounter = Math.Min(tryCounter, MaxInitializationTryCount);
            if (webView2Exception != null)
            {
                EmitWebView2InitializationErrorMetric(settingsGroupName, errorReasons.ToString(), tryCounter);
                // Only the last attempt's exception reaches the caller; earlier reasons survive
                // only in the log and the metric.
                throw webView2Exception;
            }
            
                        // Taken from the environment actually bound to this control; it falls back
                        // to "unknown" when the core or its environment is null.
                        string boundVersion = CoreWebView2?.Environment?.BrowserVersionString ?? "unknown";
                        EmitWebView2InitializationSuccessMetric(settingsGroupName, tryCounter, boundVersion);
                        _initialized = true;
                        // These process-wide metric values are filled once, by the first
                        // successful initialization that finds them empty, and never overwritten.
                        if (string.IsNullOrEmpty(MetricsManager.WebView2RuntimeVersion))
                        {
                            MetricsManager.WebView2RuntimeVersion = version ?? "unknown";
                        }
                        if (string.IsNullOrEmpty(MetricsManager.WebView2EvergreenVersion))
                        {
                            // Probes the system-wide installed runtime, as opposed to the bundled
                            // folder that produced version above.
                            MetricsManager.WebView2EvergreenVersion = GetSystemEvergreenVersion();
                        }

                        // Runs after _initialized is set, because DeleteAllCookies calls
                        // EnsureInitialized. Only the first successful initialization in the
                        // process logs this and honours DeleteAllCookiesWhenInitialize; later
                        // controls skip the cookie wipe even if they request it.
                        if (IsFirstInitialize())
                        {
                            Log.Info($"WebView2 initialized successfully (version: {version}, evergreenVersion: {MetricsManager.WebView2EvergreenVersion}, browserExeFolder: {browserExeFolder}, userDataFolder: {userDataFolder})");
                            if (settings.DeleteAllCookiesWhenInitialize)
                            {
                                DeleteAllCookies();
                            }
                        }
        }

        /// <summary>
        /// Matches "Operation aborted" anywhere in the message, ignoring case; every other message
        /// maps to the environment-creation error. The original exception is kept as the inner
        /// exception.
        /// </summary>
        private static WorkspacesClientException ConvertWebView2InitializationException(Exception ex)
        {
            ErrorCode errorCode = ex.Message.Contains("Operation aborted", StringComparison.OrdinalIgnoreCase) ?
                ErrorCode.EXTENDED_WEB_BROWSER_OPERATION_ABORTED : ErrorCode.EXTENDED_WEB_BROWSER_ENVIRONMENT_CREATION_FAILURE;
            return new WorkspacesClientException(ex, errorCode);
        }

        /// <summary>
        /// Type checks also match subclasses; every other exception type is treated as retriable.
        /// </summary>
        private static bool IsWebView2InitializationExceptionRetriable(Exception ex)
        {
            if (ex is InvalidOperationException || ex is ObjectDisposedException)
            {
                return false;
            }
            return true;
        }

        private static void EmitWebView2InitializationSuccessMetric(string settingsGroupName, int tryCount, string boundVersion)
        {
            Metric.Emit(Operation.EXTENDED_WEB_BROWSER_INITIALIZATION, MetricResult.Success, 
                new KeyValuePair<Dimension, string>(Dimension.WebView2ComponentName, settingsGroupName), 
                new KeyValuePair<Dimension, string>(Dimension.WebView2BoundVersion, boundVersion),
                new KeyValuePair<Dimension, string>(Dimension.WebView2InitializationAttempts, $"{tryCount}"));
        }

        private static void EmitWebView2InitializationErrorMetric(string settingsGroupName, string errorReason, int tryCount)
        {
            Metric.Emit(Operation.EXTENDED_WEB_BROWSER_INITIALIZATION, MetricResult.Failure, 
                new KeyValuePair<Dimension, string>(Dimension.WebView2ComponentName, settingsGroupName), 
                new KeyValuePair<Dimension, string>(Dimension.WebView2ErrorReason, errorReason),
                new KeyValuePair<Dimension, string>(Dimension.WebView2InitializationAttempts, $"{tryCount}"));
        }

        /// <summary>
        /// Null settings or a null name both give an empty string, so all unnamed controls share a
        /// single dispose-lookup key.
        /// </summary>
        private static string GetSettingGroupName(ExtendedWebView2Settings settings)
        {
            return (settings?.SettingGroupName ?? "").Trim();
        }

        /// <summary>
        /// Returns the milliseconds left in the 2-second window since the recorded dispose, never
        /// below zero. If the clock reads earlier than the dispose time, the elapsed time counts as
        /// zero and the full 2000 ms is returned. Example: dispose at 10:00:00.000 and now
        /// 10:00:01.200 gives 2000 - 1200 = 800.
        /// </summary>
        private static int CalculateWebView2InitializeTimeoutInMillis(string settingGroupName)
        {
            if (WebView2DisposedLookup.ContainsKey(settingGroupName))
            {
                DateTime now = DateTime.Now;
                var lastDisposedTime = WebView2DisposedLookup.First(x => settingGroupName.Equals(x.Key, StringComparison.InvariantCultureIgnoreCase)).Value;
                TimeSpan timePassed = now > lastDisposedTime ? now - lastDisposedTime : TimeSpan.FromMilliseconds(0);
                return (int)Math.Max(MaxWaitingTimeForDisposeWebView2.TotalMilliseconds - timePassed.TotalMilliseconds, 0);
            }
            return 0;
        }

        /// <summary>
        /// Returns true when the flag was still set and clears it, so later calls in the process
        /// return false.
        /// </summary>
        private static bool IsFirstInitialize()
        {
            if (!_firstInitialize)
            {
                return false;
            }
            
            lock (_firstInitializeLock)
            {
                _firstInitialize = false;
            }
            
            return true;
        }

        /// <summary>
        /// A null URI is ignored silently, but an uninitialized control throws
        /// InvalidOperationException.
        /// </summary>
        public void SetBrowserUrl(Uri uri)
        {
            if (uri == null) return;
            EnsureInitialized();
            CoreWebView2.Navigate(uri.AbsoluteUri);
        }

        /// <summary>
        /// Runs the page-content script through the control's dispatcher. Dispatcher.Invoke returns
        /// the task created by the async lambda, which is then awaited; with no dispatcher the
        /// result is an empty string.
        /// </summary>
        public async Task<string> GetBrowserHtml()
        {
            EnsureInitialized();
            
            if (Dispatcher != null) 
            {
                return await Dispatcher.Invoke(async () =>
                {
                    return await EvaluateJavaScriptAsync(JavascriptInjector.RetrievePageContent).ConfigureAwait(true);
                }).ConfigureAwait(true);
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Whitespace-only or null scripts return empty without running. Otherwise
        /// ExecuteScriptAsync returns the result JSON-encoded, and it is cleaned in two steps: for
        /// a returned text of "a\nb" in quotes, the quotes are stripped first and Regex.Unescape
        /// then turns the backslash-n into a real newline.
        /// </summary>
        public async Task<string> EvaluateJavaScriptAsync(string script)
        {
            EnsureInitialized();
            
            if (string.IsNullOrWhiteSpace(script))
            {
                Log.Warning("Javascript to be executed is null or empty");
                return string.Empty;
            }

            // InvokeAsync on the application dispatcher yields an operation whose Result is the
            // lambda's inner Task<string>, which is then awaited.
            return await Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    return UnescapeJavaScriptResult(RemoveEnclosingQuotes(await ExecuteScriptAsync(script).ConfigureAwait(true)));
                }
                catch (Exception e)
                {
                    // A true result means the browser still answers a probe script, so the failure
                    // came from the script itself and is rethrown. A false result means the
                    // browser is unusable, so the error is logged and an empty string is returned.
                    if (await IsWebView2InValidState().ConfigureAwait(true))
                    {
                        throw;
                    }
                    Log.Error("ExecuteScriptAsync failed since WebView2 is not in a valid state (error: {0}) ", e.Message, e);
                    return string.Empty;
                }
            }).Result.ConfigureAwait(true);
        }

        /// <summary>
        /// Returns true when a trivial script runs, which proves the browser can still execute
        /// code. A null core returns false without a metric; a probe exception returns false and
        /// emits a failure metric with the message.
        /// </summary>
        private async Task<bool> IsWebView2InValidState()
        {
            string settingsGroupName = GetSettingGroupName(_settings);
            try
            {
                if (CoreWebView2 == null)
                {
                    return false;
                }
                
                await ExecuteScriptAsync($"1+1").ConfigureAwait(true);
                Metric.Emit(Operation.EXTENDED_WEB_BROWSER_CHECK_VALID_STATE, MetricResult.Success,
                    new KeyValuePair<Dimension, string>(Dimension.WebView2ComponentName, settingsGroupName));
                return true;
            }
            catch (Exception e)
            {
                Log.Error("WebView2 ExecuteScript cannot be used since it is not in a valid state (componentName: {0}, error: {1})", settingsGroupName, e.Message, e);
                Metric.Emit(Operation.EXTENDED_WEB_BROWSER_CHECK_VALID_STATE, MetricResult.Failure, 
                    new KeyValuePair<Dimension, string>(Dimension.WebView2ComponentName, settingsGroupName), 
                    new KeyValuePair<Dimension, string>(Dimension.ErrorMessage, e.Message));
                return false;
            }
        }

        /// <summary>
        /// Strips only when the trimmed text starts and ends with a double quote and is longer than
        /// one character. For example, "abc" in quotes becomes abc, while a lone quote character,
        /// or text without both quotes, is returned unchanged and untrimmed.
        /// </summary>
        private static string RemoveEnclosingQuotes(string text)
        {
            string ret = (text ?? "").Trim();
            if (ret.StartsWith("\"", StringComparison.InvariantCulture) && ret.EndsWith("\"", StringComparison.InvariantCulture) &&
                ret.Length > 1)
            {
                //remove first quote
                ret = ret.Remove(0, 1);
                //remove last quote
                int lastIndex = ret.LastIndexOf('"');
                return ret.Remove(lastIndex, 1);
            }
            return text;
        }

        private static string UnescapeJavaScriptResult(string result)
        {
            // DO NOT REPLACE WITH System.Net.WebUtility.UrlDecode(result) SINCE IT WILL AFFECT + CHARACTER
            return Regex.Unescape(result);
        }

        /// <summary>
        /// Adding the same delegate twice makes it run twice per message.
        /// </summary>
        public void SetupJavaScriptCallback(Action<string> callback)
        {
            _callbackActions.Add(callback);
        }

        /// <summary>
        /// Copies only name, value and path into System.Net cookies, dropping domain, expiry and
        /// flags. A missing cookie manager, a null result or any exception from the manager all
        /// yield an empty list; exceptions are logged as warnings.
        /// </summary>
        public async Task<IEnumerable<System.Net.Cookie>> GetCookies(Uri uri)
        {
            EnsureInitialized();
            var cookies = new List<System.Net.Cookie>();
            if (CoreWebView2?.CookieManager != null)
            {
                try
                {
                    var coreCookies = await CoreWebView2.CookieManager.GetCookiesAsync(uri?.AbsoluteUri)
                        .ConfigureAwait(true);
                    if (coreCookies != null)
                    {
                        foreach (var cookie in coreCookies)
                        {
                            cookies.Add(new System.Net.Cookie(cookie.Name, cookie.Value, cookie.Path));
                        }
                        return cookies;
                    }
                }
                catch (Exception e)
                {
                    Log.Warning($"WebView2.GetCookiesAsync threw exception. Continuing with error: {e.Message}", e);
                }
            }
            return cookies;
        }

        /// <summary>
        /// Requires initialization and clears cookies through the core's cookie manager; a missing
        /// manager is skipped silently.
        /// </summary>
        public void DeleteAllCookies()
        {
            EnsureInitialized();
            if (CoreWebView2?.CookieManager != null)
            {
                Log.Debug($"WebView2 DeleteAllCookies");
                CoreWebView2.CookieManager.DeleteAllCookies();
            }   
        }

        /// <summary>
        /// The dispose-time record is added before _settings is cleared, because
        /// GetSettingGroupName reads _settings for the key. _initialized is reset even on the
        /// finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _initialized = false;
            
            if (disposing)
            {
                CoreWebView2InitializationCompleted -= ExtendedWebView2_CoreWebView2InitializationCompleted;

                // Reading CoreWebView2 or detaching its handlers can throw after a browser process
                // crash; only those two exception types are caught, so the rest of dispose still
                // runs.
                try
                {
                    if (CoreWebView2 != null)
                    {
                        CoreWebView2.ClientCertificateRequested -= CoreWebView2_ClientCertificateRequested;
                        CoreWebView2.PermissionRequested -= CoreWebView2_PermissionRequested;
                        CoreWebView2.ProcessFailed -= CoreWebView2_ProcessFailed;
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is ObjectDisposedException)
                {
                    Log.Warning($"WebView2 was not accessible during dispose, likely because the browser process crashed. Continuing dispose: {e.Message}");
                }
                
                _callbackActions.Clear();
                
                var componentName = GetSettingGroupName(_settings);
                // An entry that no initialization has consumed yet is kept with its older time, so
                // a later wait is measured from the earlier dispose.
                if (!WebView2DisposedLookup.ContainsKey(componentName))
                {
                    WebView2DisposedLookup.Add(componentName, DateTime.Now);
                }
                
                _settings = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Called from JavaScriptCallbackObject.PostMessage. An exception in one callback stops the
        /// callbacks registered after it.
        /// </summary>
        private void CallbackFromJavascript(string message)
        {
            foreach (var callbackAction in _callbackActions)
            {
                callbackAction.Invoke(message);
            }
        }

        private void EnsureInitialized()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("WebView2 control not initialized.");
            }
        }

        private async Task<CoreWebView2Environment> CreateWebView2Environment(string browserExecutableFolder, string userDataFolder)
        {
            string proxyMode = ParseProxyMode(_settings?.ProxySettings);
            string proxyServer = null;
            string proxyPort = null;

            switch (proxyMode)
            {
                case "direct":
                    {
                        proxyServer = "--proxy-server=\"direct://\"";
                        break;
                    }
                case "fixed_servers":
                    {
                        proxyServer = $"--proxy-server={_settings?.ProxySettings?.ProxyAddress}";
                        proxyPort = $":{_settings?.ProxySettings?.ProxyPort}";
                        break;
                    }
            }
            
            var webView2Options = new CoreWebView2EnvironmentOptions($"{proxyServer}{proxyPort}");
            return await CoreWebView2Environment.CreateAsync(browserExecutableFolder, userDataFolder, webView2Options)
                .ConfigureAwait(true);
        }

        /// <summary>
        /// Resolves through the main module's file path, so the bundled runtime is looked for
        /// beside the running executable.
        /// </summary>
        private static string GetCurrentProcessDirectory()
        {
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        }
        
        /// <summary>
        /// Maps settings to one of three mode strings: null settings, NONE and any unlisted type
        /// give "direct", DEFAULT gives "system", and CUSTOM gives "fixed_servers".
        /// </summary>
        private static string ParseProxyMode(ProxySettings proxySettings)
        {
            if (proxySettings == null)
            {
                Log.Debug($"Received null proxySettings, No proxy will be used for WebView2 browser");
                return "direct";
            }

            switch (proxySettings.ProxyType)
            {
                case ProxyType.DEFAULT:
                {
                    Log.Debug($"OS level proxy will be used for WebView2 browser");
                    return "system";
                }
                case ProxyType.CUSTOM:
                {
                    Log.Debug($"Custom proxy will be used for WebView2 browser. Proxy Address: {proxySettings.ProxyAddress}, Proxy Port: {proxySettings.ProxyPort}");
                    return "fixed_servers";
                }
                case ProxyType.NONE:
                default:
                {
                    Log.Debug($"No proxy will be used for WebView2 browser");
                    return "direct";
                }
            }
        }

        /// <summary>
        /// Treats any non-blank version string as installed, including the "Unknown" fallback that
        /// GetWebView2Version returns on pre-10 Windows.
        /// </summary>
        private static bool IsWebView2Installed()
        {
            string version = GetWebView2Version();
            return !string.IsNullOrEmpty((version ?? "").Trim());
        }

        public static string GetBrowserExecutableFolder()
        {
            return Path.Combine(GetCurrentProcessDirectory(), WebView2RuntimeSubFolder);
        }

        /// <summary>
        /// Asks the runtime for the version in the bundled folder. On an exception it returns
        /// empty, which means not installed, except on Win32NT with a major version below 10, where
        /// it returns "Unknown"; e.g. a major version of 6 yields "Unknown".
        /// </summary>
        public static string GetWebView2Version()
        {
            string version;
            string browserExecutableFolder = GetBrowserExecutableFolder();
            try
            {
                version = CoreWebView2Environment.GetAvailableBrowserVersionString(browserExecutableFolder);
            }
            catch (Exception e)
            {
                Version currentOSVersion = Environment.OSVersion?.Version;
                PlatformID? currentPlatformId = Environment.OSVersion?.Platform;
                Log.Warning("CoreWebView2Environment.GetAvailableBrowserVersionString failed (" +
                            $"ErrorMessge: ${e.Message}, OS-Platform: {currentPlatformId}, Os-Version: {currentOSVersion?.Major ?? 0})");
                version = string.Empty;
                int osMajorVersion = currentOSVersion?.Major ?? 0;
                if (currentPlatformId == PlatformID.Win32NT && osMajorVersion < 10)
                {
                    //If OS version less than Windows 10 this error may be get as we cannot install Webview runtime on this OS version
                    version = "Unknown";
                }
            }
            return version;
        }

        /// <summary>
        /// Called without a folder, so it reports the system-wide runtime rather than the bundled
        /// one; an empty result or any exception gives "none".
        /// </summary>
        private static string GetSystemEvergreenVersion()
        {
            try
            {
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                return string.IsNullOrEmpty(version) ? "none" : version;
            }
            catch (Exception e)
            {
                Log.Debug("Unable to detect system Evergreen WebView2 version: " + e.Message);
                return "none";
            }
        }

        /// <summary>
        /// Runs when EnsureCoreWebView2Async completes. On failure it rethrows the reported
        /// exception, or an ApplicationException when none is given. On success it reads _settings,
        /// which InitializeAsync set beforehand, registers the host object if allowed, attaches the
        /// four request handlers and copies fourteen browser settings.
        /// </summary>
        private void ExtendedWebView2_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            if (!e.IsSuccess)
            {
                Log.Warning("WebView2 initialization failed with an exception: {0}", e.InitializationException);
                if (e.InitializationException != null)
                {
                    throw e.InitializationException;
                }
                throw new ApplicationException("WebView2 initialization failed");
            }
            
            if (_settings.AreHostObjectsAllowed)
            {
                // The registered name matches the path in JsNativeCallFunction, so page scripts
                // can call PostMessage on this object.
                CoreWebView2.AddHostObjectToScript("JsCallbackObject", new JavaScriptCallbackObject(this));
            }
            
            // Dispose detaches the certificate, permission and process-failure handlers again; the
            // new-window handler is not detached there.
            CoreWebView2.ClientCertificateRequested += CoreWebView2_ClientCertificateRequested;
            CoreWebView2.PermissionRequested += CoreWebView2_PermissionRequested;
            CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;
            CoreWebView2.ProcessFailed += CoreWebView2_ProcessFailed;
            
            CoreWebView2.Settings.IsScriptEnabled = _settings.IsScriptEnabled;
            CoreWebView2.Settings.AreHostObjectsAllowed = _settings.AreHostObjectsAllowed;
            CoreWebView2.Settings.IsWebMessageEnabled = _settings.IsWebMessageEnabled;
            CoreWebView2.Settings.IsZoomControlEnabled = _settings.IsZoomControlEnabled;
            CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = _settings.AreBrowserAcceleratorKeysEnabled;
            CoreWebView2.Settings.IsPinchZoomEnabled = _settings.IsPinchZoomEnabled;
            CoreWebView2.Settings.IsSwipeNavigationEnabled = _settings.IsSwipeNavigationEnabled;
            CoreWebView2.Settings.IsStatusBarEnabled = _settings.IsStatusBarEnabled;
            CoreWebView2.Settings.AreDefaultContextMenusEnabled = _settings.AreDefaultContextMenusEnabled;
            CoreWebView2.Settings.IsBuiltInErrorPageEnabled = _settings.IsBuiltInErrorPageEnabled;
            CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = _settings.AreDefaultScriptDialogsEnabled;
            CoreWebView2.Settings.IsGeneralAutofillEnabled = _settings.IsGeneralAutofillEnabled;
            CoreWebView2.Settings.IsPasswordAutosaveEnabled = _settings.IsPasswordAutosaveEnabled;
            CoreWebView2.Settings.AreDevToolsEnabled = _settings.AreDevToolsEnabled;
        }

        /// <summary>
        /// Raised with the chosen certificate, or with null arguments when no certificate could be
        /// selected.
        /// </summary>
        public event EventHandler<CertificateSelectedEventArgs> CertificateSelected;
        public event EventHandler<CoreWebView2PermissionRequestedEventArgs> PermissionRequested;
        public event EventHandler<NewWindowRequestedEventArgs> NewWindowRequested;

        /// <summary>
        /// Marking the request handled stops the browser from opening its own window; subscribers
        /// get the target URI and whether the user started it, and with no subscribers the request
        /// is simply dropped.
        /// </summary>
        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            e.Handled = true;

            if (NewWindowRequested != null)
            {
                NewWindowRequested.Invoke(this, new NewWindowRequestedEventArgs(e.Uri, e.IsUserInitiated));
            }
        }

        /// <summary>
        /// Only logs and emits a failure metric with the exit code as a generic code; the browser
        /// is not restarted here.
        /// </summary>
        private void CoreWebView2_ProcessFailed(object sender, CoreWebView2ProcessFailedEventArgs e)
        {
            var settingsGroupName = GetSettingGroupName(_settings);
            Log.Error($"WebView2 process failed (componentName: {settingsGroupName}, " +
                $"kind: {e.ProcessFailedKind}, reason: {e.Reason}, exitCode: {e.ExitCode})");

            Metric.Emit(
                Operation.EXTENDED_WEB_BROWSER_CHECK_VALID_STATE,
                MetricResult.Failure,
                new KeyValuePair<Dimension, string>(Dimension.WebView2ComponentName, settingsGroupName),
                new KeyValuePair<Dimension, string>(Dimension.WebView2ErrorReason, $"ProcessFailed:{e.ProcessFailedKind}"),
                new KeyValuePair<Dimension, string>(Dimension.GenericCode1, e.ExitCode.ToString()));
        }

        /// <summary>
        /// Takes a deferral so the request waits while the selection dialog is open; disposing it
        /// at the end of the using block completes the request. Only smart-card certificates are
        /// offered. Every outcome raises CertificateSelected once: with the chosen certificate on
        /// success, or with null through HandleClientCertificateSelectionError.
        /// </summary>
        private void CoreWebView2_ClientCertificateRequested(object sender, CoreWebView2ClientCertificateRequestedEventArgs e)
        {
            Log.Debug($"WebView2 Browser ClientCertificateRequested called while accessing host : {e.Host} and port : {e.Port}");

            try
            {
                using (var deferral = e.GetDeferral())
                {
                    // Marked handled before any selection, so the request stays handled whether or
                    // not a certificate gets chosen.
                    e.Handled = true;

                    var availableCertificates = e.MutuallyTrustedCertificates?
                        .Where(c => c.Kind == CoreWebView2ClientCertificateKind.SmartCard)
                        .ToList();

                    if (availableCertificates == null || availableCertificates.Count == 0)
                    {
                        HandleClientCertificateSelectionError("No valid certificates found for user.", MetricResult.Failure);
                        return;
                    }

                    if (TryGetSelectedCertificateFromUser(availableCertificates, out var selectedCertificatePair))
                    {
                        var selectedCertificate = selectedCertificatePair.Key;
                        e.SelectedCertificate = selectedCertificatePair.Value;
                        CertificateSelected?.Invoke(this, new CertificateSelectedEventArgs(selectedCertificate));

                        Log.Debug($"User selected certificate Name : {selectedCertificate.GetNameInfo(X509NameType.SimpleName, true)}, Subject : {selectedCertificate.Subject}");
                        Metric.Emit(Operation.USER_SELECTED_CLIENT_CERTIFICATE, MetricResult.Success);
                    }
                    else
                    {
                        HandleClientCertificateSelectionError("No certificate was selected by user.", MetricResult.Failure);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error($"Exception : {exception}");
                HandleClientCertificateSelectionError("Exception encountered while trying to get user to select a certificate.", MetricResult.Error);
            }
        }

        /// <summary>
        /// Converts each browser certificate to an X509Certificate2 and keeps a lookup back to the
        /// original. It then shows a single-selection system dialog owned by the process main
        /// window and maps the first selected certificate back through the lookup. Cancelling or
        /// selecting nothing returns false with a default pair.
        /// </summary>
        private static bool TryGetSelectedCertificateFromUser(List<CoreWebView2ClientCertificate> trustedCertificates,
            out KeyValuePair<X509Certificate2, CoreWebView2ClientCertificate> result)
        {
            result = new KeyValuePair<X509Certificate2, CoreWebView2ClientCertificate>();
            var certificateLookup = new Dictionary<X509Certificate2, CoreWebView2ClientCertificate>();
            var x509Certificates = new X509Certificate2Collection();
            foreach (var trustedCertificate in trustedCertificates)
            {
                var x509Cert = trustedCertificate.ToX509Certificate2();
                certificateLookup.Add(x509Cert, trustedCertificate);
                x509Certificates.Add(x509Cert);
            }

            IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;

            X509Certificate2Collection collection = X509Certificate2UI.SelectFromCollection(x509Certificates,
                LocalizedStrings.CERTIFICATE_DIALOG_TITLE,
                LocalizedStrings.CERTIFICATE_DIALOG_DESCRIPTION,
                X509SelectionFlag.SingleSelection,
                mainWindowHandle);

            if (collection.Count > 0)
            {
                var selectedCert = collection[0];
                result = new KeyValuePair<X509Certificate2, CoreWebView2ClientCertificate>(selectedCert, certificateLookup[selectedCert]);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends null event arguments to CertificateSelected subscribers to signal that no
        /// certificate was chosen, then emits the metric with the given result.
        /// </summary>
        private void HandleClientCertificateSelectionError(string message, MetricResult result)
        {
            Log.Warning($"Issues with selecting client certificate. {message}");
            CertificateSelected?.Invoke(this, null);
            Metric.Emit(Operation.USER_SELECTED_CLIENT_CERTIFICATE, result);
        }

        /// <summary>
        /// Subscribers receive the raw request arguments and decide the outcome themselves. Without
        /// subscribers, camera and microphone requests are denied and all other kinds keep the
        /// browser's default state.
        /// </summary>
        private void CoreWebView2_PermissionRequested(object sender, CoreWebView2PermissionRequestedEventArgs e)
        {
            if (PermissionRequested != null) 
            { 
                PermissionRequested.Invoke(this, e);
            }
            else 
            {
                if (e.PermissionKind == CoreWebView2PermissionKind.Camera)
                {
                    e.State = CoreWebView2PermissionState.Deny;
                }

                if (e.PermissionKind == CoreWebView2PermissionKind.Microphone)
                {
                    e.State = CoreWebView2PermissionState.Deny;
                }
            }
        }

        /// <summary>
        /// COM-visible so that AddHostObjectToScript can expose it to page scripts; PostMessage
        /// forwards each message to the owning control's registered callbacks.
        /// </summary>
        [ComVisible(true)]
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public class JavaScriptCallbackObject
        {
            private ExtendedWebView2 _webview2;

            public JavaScriptCallbackObject(ExtendedWebView2 webview2)
            {
                _webview2 = webview2;
            }

            public void PostMessage(string msg)
            {
                _webview2.CallbackFromJavascript(msg);
            }
        }
    }
}
