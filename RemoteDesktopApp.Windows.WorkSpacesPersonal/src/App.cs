using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;
using TorteRio.UI;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal
{
    /// <summary>Application lifecycle: bootstraps DI, telemetry, CLI args, and the main window.</summary>
    public partial class App : Application
    {
        /// <summary>Global service provider for ViewModel/service injection.</summary>
        internal static IServiceProvider Services =>
            ((App)Application.Current)._serviceProvider;

        /// <summary>
        /// This starts as a null logger so that any log call before InitializeTelemetry, or after
        /// it throws, is discarded and does not fail on null.
        /// </summary>
        private Amazon.CalmeNix.ILogger _launcherLogger = LogManager.GetNullLogger();
        private string _lastKnownHcFingerprint = string.Empty;
        private CommandLineOptions _parsedOptions = new CommandLineOptions();
        private ServiceProvider? _serviceProvider;

        /// <summary>Splash screen shown on a dedicated STA thread. Null for SSO callback launches.</summary>
        private SplashHandle? _splashHandle;

        /// <summary>
        /// App-level theme change notification, raised with the current dark-mode state after
        /// the OS theme, accent color or high-contrast state changes.
        /// </summary>
        internal static event EventHandler<bool>? ThemeChanged;

        /// <summary>Raises <see cref="ThemeChanged"/> with the given dark-mode state.</summary>
        internal static void NotifyThemeChanged(bool isDark) => ThemeChanged?.Invoke(Application.Current, isDark);

        /// <summary>Re-applies brand + accent from the saved theme setting.</summary>
        internal static void SyncThemeFromSettings()
        {
            ThemeManager.SwapBrandAndAccent(
                ThemeManager.Parse((Services?.GetService(typeof(AppServices.ISettingsService)) as AppServices.ISettingsService)?.Settings.Theme),
                null);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Configure taskbar identity before any window is created.
            TaskbarIdentity.Initialize();

            // Set app-level text rendering defaults to ClearType for best display quality
            TextOptions.TextFormattingModeProperty.OverrideMetadata(
                typeof(Visual), new FrameworkPropertyMetadata(TextFormattingMode.Display));
            TextOptions.TextRenderingModeProperty.OverrideMetadata(
                typeof(Visual), new FrameworkPropertyMetadata(TextRenderingMode.ClearType));

            // Read OS theme before creating the splash.
            _lastKnownDarkMode = ThemeManager.IsWindowsInDarkMode();
            // High Contrast state and fingerprint are captured at startup so that the first poll
            // only reacts to real changes.
            _lastKnownHighContrast = SystemParameters.HighContrast;
            if (_lastKnownHighContrast)
            {
                _lastKnownHcFingerprint = ThemeManager.ComputeHighContrastFingerprint();
            }

            // Merge the theme and apply the OS-theme default brand + accent at cold start; the
            // saved theme is applied once DI is built.
            ThemeManager.Apply(AppTheme.System);

            // Seed the accent poll cache so the first 1-sec tick doesn't immediately re-apply
            // the same accent we just swapped to.
            if (TryReadAccentAbgr(out var initialAccent))
            {
                _lastKnownAccentAbgr = initialAccent;
            }

            // Apply saved locale at startup for fast first render.
            var savedLocale = RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.SettingsService.TryPeekLocale();
            // Only a non-null peeked locale is applied. The saved locale is applied again after DI
            // is built.
            if (savedLocale is not null)
                LocalizationManager.Instance.Locale = savedLocale;

            // An SSO callback launch has no UI, so no splash is shown for it.
            var earlyUri = UriSchemeHandler.ExtractUriArgument(e.Args);
            if (!UriSchemeHandler.IsSsoCallback(earlyUri))
            {
                _splashHandle = SplashWindow.ShowOnDedicatedThread();
            }

            // Subscribe to OS theme changes.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;

            // Also poll every second as a fallback for missed theme, accent and high-contrast changes.
            var themeCheckTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
            };
            themeCheckTimer.Tick += OnThemePollTick;
            themeCheckTimer.Start();

            var localAppData = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Amazon Web Services", "Amazon WorkSpaces");

            // Initialize telemetry logger and metrics BEFORE command-line parsing
            // so that CommandLineParseException can be logged.
            // Fall back to the event log only if telemetry init itself fails.
            try
            {
                InitializeTelemetry(localAppData);
                // The logger starts at Info so that parse and validation errors are logged before
                // the CLI level is known; the level from --log-level replaces it once parsing
                // succeeds.
                ApplyLogLevel(LogLevel.Info); // default — overridden later by --log-level
            }
            catch (Exception telemetryInitEx)
            {
                try { EventLog.WriteEntry("Application", $"[Amazon WorkSpaces Client] Telemetry initialization failed: {telemetryInitEx}", EventLogEntryType.Warning); }
                catch (Exception) { /* best effort */ }
            }

            // Clean up old logs in the background
            LogDirectoryCleanup.RunInBackground(localAppData, _launcherLogger);

            // Clean up WebView2 user data in the background.
            WebView2UserDataCleanup.RunInBackground(_launcherLogger);

            // Parse command-line options.
            CommandLineOptions cmdOptions;
            try
            {
                cmdOptions = CommandLineParser.Parse(e.Args);
            }
            catch (CommandLineParseException ex)
            {
                _launcherLogger.Error("[App] Command-line parse error: {ErrorMessage}", ex.Message);
                Shutdown();
                return;
            }

            // Validate DCV passthrough args.
            try
            {
                DcvWpf.DcvArgumentValidator.Validate(cmdOptions.PassThroughArgs);
            }
            catch (ArgumentException ex)
            {
                _launcherLogger.Error("[App] DCV argument validation error: {ErrorMessage}", ex.Message);
                Shutdown();
                return;
            }

            // This runs after a successful parse only, so a bad command line is logged at the
            // default Info level and then shuts down without reaching this call.
            ApplyLogLevel(cmdOptions.LogLevel);

            // Log startup diagnostics after apply so the effective level is honored.
            LogStartupDiagnostics();
            _launcherLogger.Info(
                "[App] Taskbar identity: unified layout={IsUnified} (AUMID + pin relaunch active when true)",
                TaskbarIdentity.IsUnifiedLayout);

            // Log metric app name override if set
            if (!string.IsNullOrEmpty(cmdOptions.MetricAppName))
            {
                _launcherLogger.Info("[App] Metric app name override: {MetricAppName} (Program dimension will be WorkSpacesWindows{MetricAppName})", cmdOptions.MetricAppName);
            }

            // Store parsed options for DI registration.
            _parsedOptions = cmdOptions;

            var launchTarget = cmdOptions.LaunchTarget?
                .StartsWith("workspaces://", StringComparison.OrdinalIgnoreCase) == true
                    ? cmdOptions.LaunchTarget : null;

            // Check if this is an SSO callback — bypass full startup
            if (launchTarget is not null && UriSchemeHandler.IsSsoCallback(launchTarget))
            {
                // The splash may already be up if the early raw-arg check missed the callback, so
                // it is closed here before the app shuts down without showing a window.
                _splashHandle?.Dismiss(null);
                _splashHandle = null;
                // The return that follows skips DI, the main window and the exception handlers, so
                // the callback path runs with the launcher logger only.
                HandleSsoCallbackAndShutdown(launchTarget);
                return;
            }

            // Parse workspaces:// URI for registration code
            RegistrationCodeUriData? regCodeUri = null;
            if (launchTarget is not null)
            {
                try
                {
                    regCodeUri = UriSchemeHandler.ParseRegistrationCodeUri(launchTarget);
                    if (regCodeUri is not null)
                    {
                        _launcherLogger.Info("[App] Launched via workspaces:// URI with registration code");
                    }
                }
                catch (Exception ex)
                {
                    _launcherLogger.Warning("[App] Failed to parse workspaces:// URI: {ErrorMessage}", ex.Message);
                    regCodeUri = null;
                }
            }

            // Create MainWindow
            var mainWindow = new MainWindow();

            // DI setup: build service provider with all registered services (AppBootstrap.ConfigureServices)
            var services = new ServiceCollection();

            // Register MainWindow as the root INavigationWindow (singleton)
            services.AddSingleton<INavigationWindow>(mainWindow);

            // Register CommandLineOptions singleton so services can inject the parsed CLI options via DI.
            services.AddSingleton(_parsedOptions);

            // Register all application services
            AppBootstrap.ConfigureServices(services, localAppData);

            // The first-run migration must finish before the saved settings are read below; it is
            // awaited synchronously here, so OnStartup blocks the UI thread until migration
            // completes.
            _serviceProvider = services.BuildServiceProvider();

            // First-run settings migration, run before the saved settings are applied.
            _serviceProvider.GetRequiredService<IMigrationCoordinator>().MigrateIfNeededAsync().GetAwaiter().GetResult();

            // Apply saved theme immediately — prevents flash of default colors.
            var settingsService = _serviceProvider.GetRequiredService<AppServices.ISettingsService>();
            ThemeManager.SwapBrandAndAccent(
                ThemeManager.Parse(settingsService.Settings.Theme),
                null);

            // Apply saved locale
            LocalizationManager.Instance.Locale = settingsService.Settings.Locale;

            // Pre-warm IDeviceIdentity in the background so it's ready when first needed.
            _ = Task.Run(() =>
            {
                try
                {
                    _serviceProvider.GetRequiredService<IDeviceIdentity>().GetDeviceUUID();
                }
                catch (Exception ex)
                {
                    _serviceProvider.GetRequiredService<Amazon.CalmeNix.ILogger>()
                        .Debug("IDeviceIdentity pre-warm failed: " + ex.Message);
                }
            });

            var metricsSessionState = _serviceProvider.GetRequiredService<Telemetry.MetricsSessionState>();

            // Determine current region for metrics
            var regRepo = _serviceProvider.GetRequiredService<IRegistrationStore>();
            var currentReg = regRepo.GetCurrentRegistration();
            var appRegion = Regions.DefaultRegion;
            if (currentReg != null && !string.IsNullOrEmpty(currentReg.RegionKey)
                && Regions.All.TryGetValue(currentReg.RegionKey, out var reg))
            {
                appRegion = reg;
                metricsSessionState.Region = $"{reg.Realm}.{reg.EndpointRegion}";
            }
            else
            {
                metricsSessionState.Region = $"{appRegion.Realm}.{appRegion.EndpointRegion}";
            }

            // Record Application.Launch metric immediately (before any async/exit paths).
            var metricsSink = _serviceProvider.GetRequiredService<IMetricsSink>();
            metricsSink.Record("Application", "Launch", 1);

            // Record SavedRegistrationsCount — count of stored registrations.
            try
            {
                metricsSink.Record("Application", "SavedRegistrationsCount",
                    regRepo.GetRegistrationList().Count);
            }
            catch
            {
                // Registration store may not be ready this early in startup — skip silently.
            }

            // Register global exception handlers for unhandled exception metrics + diagnostic logs
            var exceptionLogger = _serviceProvider.GetRequiredService<Amazon.CalmeNix.ILogger>();

            // Crash report uploader; null when it couldn't be built.
            var crashUploader = BuildCrashUploader(exceptionLogger);

            AppDomain.CurrentDomain.UnhandledException += (_, args) =>
            {
                if (args.ExceptionObject is Exception ex)
                    UnhandledExceptionReporter.Report(metricsSink, exceptionLogger, crashUploader, ex, isTerminating: true);
            };

            // Reporting does not set args.Handled, so a dispatcher exception still ends the
            // process after it is recorded, which matches isTerminating: true.
            DispatcherUnhandledException += (_, args) =>
            {
                UnhandledExceptionReporter.Report(metricsSink, exceptionLogger, crashUploader, args.Exception, isTerminating: true);
            };

            // Each inner exception of the flattened aggregate is reported on its own; SetObserved
            // stops the unobserved exception from being escalated, so these are reported as
            // non-terminating.
            TaskScheduler.UnobservedTaskException += (_, args) =>
            {
                if (args.Exception is not null)
                {
                    foreach (var inner in args.Exception.Flatten().InnerExceptions)
                        UnhandledExceptionReporter.Report(metricsSink, exceptionLogger, crashUploader, inner, isTerminating: false);
                }
                args.SetObserved();
            };

            // Resolve the auto log upload handler singleton so it starts up.
            _serviceProvider.GetRequiredService<Telemetry.AutoLogUploadToggleHandler>();

            // Pre-warm the Aperture client in the background. Failures are only logged.
            _ = Task.Run(async () =>
            {
                try
                {
                    await _serviceProvider.GetRequiredService<IApertureClient>()
                        .GetFormTemplateAsync("Springboard", "SpringboardUserFeedback", "2.0.0", "en")
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _launcherLogger.Debug("[App] Aperture pre-warm failed: {Type} {Message}",
                        ex.GetType().Name, ex.Message);
                }
            });

            // Launch AutoUpdateHelper if launcher is a per-user install
            _serviceProvider.GetRequiredService<IAutoUpdateHelperLauncher>().LaunchIfPerUserInstall();

            // Start background health checks
            _ = _serviceProvider.GetRequiredService<IHealthCheckOrchestrator>().StartAsync();

            var viewModel = _serviceProvider.GetRequiredService<MainWindowViewModel>();
            mainWindow.DataContext = viewModel;

            // Once the window content has loaded, kick off the pre-session workflow.
            mainWindow.Loaded += async (_, _) =>
            {
                // Dismiss splash before any modal dialog so it doesn't cover the notice.
                _splashHandle?.Dismiss(mainWindow);
                _splashHandle = null;

                // Third-Party Notice popup — shown once on first launch (before auth).
                // User must accept to continue. Decline exits the app.
                if (!settingsService.Settings.ThirdPartyNoticeAccepted)
                {
                    _launcherLogger.Info("[App] Showing Third-Party Notice popup (first run)");
                    var notice = new ThirdPartyNoticeWindow { Owner = mainWindow };
                    // ShowDialog returns null or false when the window is closed without
                    // accepting, and both count as a decline.
                    if (notice.ShowDialog() != true)
                    {
                        // User declined — exit the application
                        _launcherLogger.Info("[App] User declined Third-Party Notice — closing app");
                        metricsSink.Record("Application", "ThirdPartyNoticeDeclined", 1);
                        // Closing the only main window ends the app under the default shutdown
                        // mode, and the early return keeps the pre-session workflow from starting.
                        mainWindow.Close();
                        return;
                    }
                    // User accepted — persist so we don't show again
                    settingsService.Settings.ThirdPartyNoticeAccepted = true;
                    try
                    {
                        await settingsService.SaveAsync();
                    }
                    catch (Exception saveEx)
                    {
                        // In-memory flag is already true, so continuing is safe; the
                        // user will see the popup again next launch.
                        _launcherLogger.Warning(
                            "[App] Failed to persist Third-Party Notice acceptance: {Error}",
                            saveEx.Message);
                        metricsSink.Record("Application", "ThirdPartyNoticeSaveFailed", 1);
                    }
                    metricsSink.Record("Application", "ThirdPartyNoticeAccepted", 1);
                    _launcherLogger.Info("[App] User accepted Third-Party Notice");
                }

                // A registration code from the URI takes precedence over the normal workflow; a
                // URI that failed to parse was already reset to null and falls through to the else
                // branch.
                if (regCodeUri is not null)
                {
                    await viewModel.StartPreSessionWorkflowFromUriAsync(
                        regCodeUri.RegistrationCode,
                        regCodeUri.Username,
                        regCodeUri.MfaCode);
                }
                else
                {
                    await viewModel.StartPreSessionWorkflowAsync();
                }
            };

            // Wire up close/minimize requests from the viewmodel
            viewModel.CloseRequested += (_, _) => mainWindow.Close();
            viewModel.MinimizeRequested += (_, _) => mainWindow.WindowState = WindowState.Minimized;

            mainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Detach the OS event handler before tearing down the DI container.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= OnUserPreferenceChanged;

            // Flush pending settings writes while the service provider is still alive.
            try
            {
                // Pending settings writes are flushed synchronously before the provider is
                // disposed below, because disposing first would release the settings service that
                // holds them.
                _serviceProvider?.GetService<AppServices.ISettingsService>()?.FlushAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _launcherLogger.Warning("[App] Settings flush on exit failed: {ErrorMessage}", ex.Message);
            }

            try
            {
                // The provider is disposed before telemetry, so services can still log while they
                // are disposed.
                _serviceProvider?.Dispose();
                TelemetryHelper.DisposeAll();
            }
            catch (Exception) { /* best effort on exit */ }
            base.OnExit(e);
        }

        /// <summary>
        /// Builds the <see cref="CrashReportUploader"/> used by <see cref="UnhandledExceptionReporter"/>.
        /// Returns null on failure; the caller treats null as "no upload available for this crash".
        /// </summary>
        private RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.ICrashReportUploader? BuildCrashUploader(
            Amazon.CalmeNix.ILogger logger)
        {
            try
            {
                // A missing ProductVersion setting becomes "unknown" rather than null.
                var productVersion = ConfigurationManager.AppSettings["ProductVersion"] ?? "unknown";
                return new CrashReportUploader(
                    _serviceProvider!.GetRequiredService<IRegistrationStore>(),
                    _serviceProvider!.GetRequiredService<AppServices.ISettingsService>(),
                    _serviceProvider!.GetRequiredService<IDeviceIdentity>(),
                    productVersion,
                    logger);
            }
            catch (Exception ex)
            {
                // Returning null here keeps the exception handlers registered without crash
                // uploads, instead of letting a build failure abort startup.
                logger.Warning("[App] Failed to build CrashReportUploader: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Handles an SSO callback invocation: processes the callback URI, then shuts down.
        /// </summary>
        private void HandleSsoCallbackAndShutdown(string uri)
        {
            // Handle the callback asynchronously on the dispatcher, then shut down.
            Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    await UriSchemeHandler.TryHandleSsoCallbackAsync(uri, _launcherLogger);
                }
                catch (Exception ex)
                {
                    _launcherLogger.Error("SSO callback handling failed: {ErrorMessage}", ex.Message);
                }
                finally
                {
                    Shutdown();
                }
            });
        }

        private bool _lastKnownDarkMode;
        private bool _lastKnownHighContrast;

        /// <summary>
        /// Last-seen DWM AccentColor (ABGR as stored), polled every second alongside theme
        /// detection. Null = not yet captured.
        /// </summary>
        private int? _lastKnownAccentAbgr;

        /// <summary>
        /// Handler for <see cref="Microsoft.Win32.SystemEvents.UserPreferenceChanged"/>; marshals the
        /// theme check onto the UI dispatcher.
        /// </summary>
        private void OnUserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
            // Only the General category is handled; other categories are ignored.
            if (e.Category == Microsoft.Win32.UserPreferenceCategory.General)
            {
                Dispatcher.InvokeAsync(CheckAndSyncTheme);
            }
        }

        /// <summary>
        /// The 1-second poll runs the same check as the OS event. It is idempotent because every
        /// branch compares against cached state first.
        /// </summary>
        private void OnThemePollTick(object? sender, EventArgs e) => CheckAndSyncTheme();

        private void CheckAndSyncTheme()
        {
            // Only InvalidOperationException is caught, which keeps the poll timer running; any
            // other exception still reaches the dispatcher's unhandled handler.
            try
            {
                CheckAndSyncThemeCore();
            }
            catch (InvalidOperationException ex)
            {
                // Cross-thread access from a theme-change subscriber; log and swallow so the timer continues.
                _launcherLogger?.Warning(
                    "[App] CheckAndSyncTheme: cross-thread invalidation suppressed: {Error}", ex.Message);
            }
        }

        private void CheckAndSyncThemeCore()
        {
            // A changed saved theme re-applies brand + accent; otherwise check for an accent change.
            var savedThemeStr = _serviceProvider?.GetService<AppServices.ISettingsService>()?.Settings.Theme;
            var newLaunchTheme = ThemeManager.Parse(savedThemeStr);
            // Applying a newly saved theme re-applies the accent too, so the cache is refreshed to
            // stop the else-if branch from applying the same accent again on the next tick.
            if (newLaunchTheme != ThemeManager.CurrentTheme)
            {
                ThemeManager.SwapBrandAndAccent(newLaunchTheme, null);
                if (TryReadAccentAbgr(out var freshAccent))
                {
                    _lastKnownAccentAbgr = freshAccent;
                }
            }
            else if (TryReadAccentAbgr(out var currentAccent) && currentAccent != _lastKnownAccentAbgr)
            {
                _lastKnownAccentAbgr = currentAccent;
                try
                {
                    ThemeManager.ApplySystemAccentColor(Application.Current);
                }
                catch (InvalidOperationException ex)
                {
                    _launcherLogger?.Warning(
                        "[App] CheckAndSyncTheme: ApplySystemAccentColor(App) cross-thread invalidation suppressed: {Error}", ex.Message);
                }
                foreach (Window window in Application.Current.Windows)
                {
                    try { ThemeManager.ApplySystemAccentColor(window); }
                    catch (InvalidOperationException ex)
                    {
                        _launcherLogger?.Warning(
                            "[App] CheckAndSyncTheme: ApplySystemAccentColor({Window}) cross-thread invalidation suppressed: {Error}",
                            window.GetType().Name, ex.Message);
                    }
                }
                // Only the accent changed here, so subscribers get the last known dark-mode flag
                // rather than a fresh reading.
                ThemeChanged?.Invoke(this, _lastKnownDarkMode);
            }

            var isDark = ThemeManager.IsWindowsInDarkMode();
            var hc = SystemParameters.HighContrast;
            // Only compute the HC fingerprint while High Contrast is on.
            var currentHighContrastFingerprint = hc
                ? ThemeManager.ComputeHighContrastFingerprint()
                : string.Empty;
            // Switching between High Contrast variants leaves the HC flag unchanged but changes
            // the system palette; the fingerprint detects that.
            bool systemColorSchemeChanged =
                hc && _lastKnownHighContrast && currentHighContrastFingerprint != _lastKnownHcFingerprint;

            if (hc != _lastKnownHighContrast || systemColorSchemeChanged)
            {
                _lastKnownHighContrast = hc;
                // Turning HC off stores an empty fingerprint, so the next time HC is turned on it
                // is caught by the flag change rather than by a fingerprint mismatch.
                _lastKnownHcFingerprint = currentHighContrastFingerprint;
                _launcherLogger?.Info(
                    "[App] High Contrast changed: HC={IsHC}, schemeChanged={SchemeChanged}, forcing brand swap",
                    hc, systemColorSchemeChanged);
                // HC requires forcing the brand swap regardless of the stored theme.
                try
                {
                    ThemeManager.SwapBrandAndAccent(newLaunchTheme, null);
                }
                catch (InvalidOperationException ex)
                {
                    _launcherLogger?.Warning("[App] CheckAndSyncTheme: HC brand swap cross-thread invalidation suppressed: {Error}", ex.Message);
                }
                if (TryReadAccentAbgr(out var freshAccentHc))
                {
                    _lastKnownAccentAbgr = freshAccentHc;
                }
                // A High Contrast change also records the dark-mode state, so the dark-mode branch
                // does not fire again for the same change on the next tick.
                _lastKnownDarkMode = isDark;
                ThemeChanged?.Invoke(this, isDark);
            }
            else if (isDark != _lastKnownDarkMode)
            {
                _lastKnownDarkMode = isDark;
                // Theme=System follows the OS, so brand and accent are re-applied.
                if (newLaunchTheme == TorteRio.UI.AppTheme.System)
                {
                    ThemeManager.SwapBrandAndAccent(newLaunchTheme, null);
                    if (TryReadAccentAbgr(out var freshAccent2))
                    {
                        _lastKnownAccentAbgr = freshAccent2;
                    }
                }
                ThemeChanged?.Invoke(this, isDark);
            }
        }

        /// <summary>
        /// Reads DWM's AccentColor registry value (ABGR, alpha in high byte) for change detection.
        /// Returns true on successful read, false on any registry access error.
        /// </summary>
        private static bool TryReadAccentAbgr(out int abgr)
        {
            try
            {
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\DWM");
                var raw = key?.GetValue("AccentColor");
                // AccentColor is stored as a DWORD; a missing value or one of any other type
                // reports false, the same as a registry error.
                if (raw is int v)
                {
                    abgr = v;
                    return true;
                }
            }
            catch
            {
                // Registry access denied / DWM key missing — caller keeps cached value.
            }
            // The out value 0 is only a placeholder; callers read it only when the method returns
            // true.
            abgr = 0;
            return false;
        }

        private void InitializeTelemetry(string localAppData)
        {
            var productVersion = ConfigurationManager.AppSettings["ProductVersion"] ?? "unknown";

            TelemetryHelper.Initialize(localAppData, productVersion);

            _launcherLogger = TelemetryHelper.GetLauncherLogger();
        }

        /// <summary>
        /// Applies the selected log level to the telemetry helper.
        /// </summary>
        private void ApplyLogLevel(LogLevel level)
        {
            // Verbose maps to the telemetry Trace level. Any unlisted value falls back to Info.
            var mapped = level switch
            {
                LogLevel.Error => Amazon.CalmeNix.Generated.LogLevel.Error,
                LogLevel.Warning => Amazon.CalmeNix.Generated.LogLevel.Warning,
                LogLevel.Info => Amazon.CalmeNix.Generated.LogLevel.Info,
                LogLevel.Debug => Amazon.CalmeNix.Generated.LogLevel.Debug,
                LogLevel.Verbose => Amazon.CalmeNix.Generated.LogLevel.Verbose,
                _ => Amazon.CalmeNix.Generated.LogLevel.Info
            };

            // This message is also logged for the default Info level applied before any CLI
            // arguments are parsed.
            _launcherLogger.Info("Log level set to {LogLevel} via CLI argument", level);

            TelemetryHelper.SetLogLevel(mapped);
        }

        private void LogStartupDiagnostics()
        {
            _launcherLogger.Info("Amazon WorkSpaces Client starting");
            _launcherLogger.Info("Target framework: " + RuntimeInformation.FrameworkDescription);
            _launcherLogger.Info(
                $"OS: {RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})");
            _launcherLogger.Info(
                $"Process architecture: {RuntimeInformation.ProcessArchitecture}");
        }
    }
}
