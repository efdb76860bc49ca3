/*
 * Starts the desktop client. Two kinds of launch do one small job and exit at once. Any other
 * launch hooks the global exception handlers, builds the container and main window, migrates
 * settings, chooses the render mode and runs the startup presenter. A URL launch that resumes SSO
 * sends the auth code over the SSO IPC client and shuts down without showing a window. App_Exit
 * stops services one at a time, each in its own try block, so that one failure does not skip the
 * rest, and then kills the process.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Autofac;
using WorkSpacesClient.Common.Entity;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.InSession;
using WorkSpacesClient.Common.Services.CrashReporter;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.Services.Metrics;
using WorkSpacesClient.Common.Services.Storage;
using WorkSpacesClient.Common.UseCases.AddInsUseCase;
using WorkSpacesClient.Common.UseCases.CommonGateways;
using WorkSpacesClient.Common.UseCases.CommonInteractors;
using WorkSpacesClient.Common.UseCases.HealthCheckUseCase;
using WorkSpacesClient.Common.UseCases.LegacySettingsMigration;
using WorkSpacesClient.Common.UseCases.ShellUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SettingUseCase.SettingPersistenceUseCase;
using WorkSpacesClient.Common.UseCases.StartupUseCase;
using WorkSpacesClient.Common.UseCases.UriSchemeUseCase;
using WorkSpacesClient.Common.UseCases.SwitchBackSurveyUseCase;
using WorkSpacesClient.Windows.ipc;
using WorkSpacesClient.Windows.ipc.model;
using WorkSpacesClient.Windows.UI.WebControl.WebViewRunningProperties;
using WorkSpacesClient.Windows.UseCases.HelperUseCase;
using WorkSpacesClient.Windows.UseCases.ShellUseCase;
using WorkSpacesClient.Windows.Infrastructure;
namespace WorkSpacesClient.Windows {
	/// <summary>
	/// Interaction logic for App.xaml, App class is the main entry point of the application
	/// </summary>
	public partial class App : System.Windows.Application {
		public App() {
		}
		/// <summary>
		/// Set by Initialize, and read by InternalStartup, ReportUnhandledException and App_Exit;
		/// App_Exit does nothing while it is null.
		/// </summary>
		private WindowsBootstrap? _windowsBootstrap;
		private MainWindow? _mainWindow;
		private StartupPresenter? _startupPresenter;
		/// <summary>
		/// Parsed from the command line in Initialize for non-URL launches, or from the first
		/// argument with a valid scheme in InternalStartup for URL launches.
		/// </summary>
		private StartUpConfigDto? _startUpConfig;
		/// <summary>
		/// Static and set only on the SSO resume path; both that path's finally block and App_Exit
		/// disconnect it.
		/// </summary>
		public static SSOAuthenticationClient ssoAuthClient;
		private bool _isHwAccEnabledFromSettings;
		private bool _isHwAccEnabledFromCmd;
		/// <summary>
		/// A launch counts as a URL launch only when this is the first argument, compared ignoring
		/// case.
		/// </summary>
		private const string URL_LAUNCH_ARG = "--uri";
		/// <summary>
		/// Static copy of the bootstrap, assigned in Initialize and used by InternalStartup to
		/// resolve the persistence provider.
		/// </summary>
		private static WindowsBootstrap? Bootstrap { get; set; }
		public async void App_Startup(object sender, StartupEventArgs e) {
			// Shortcut stamping request: stamp and exit without showing any window.
			if (ShortcutAumidStamper.IsStampRequest(e.Args)) {
				ShortcutAumidStamper.Run();
				Shutdown(0);
				return;
			}
			// The launch was handed off: migrate the taskbar pins and exit.
			if (LauncherHandoff.TryHandOff(e.Args)) {
				ShortcutAumidStamper.MigrateTaskbarPins();
				Shutdown();
				return;
			}
			// Normal launch: set up the taskbar identity, then migrate the
			// taskbar pins in the background so the UI thread never waits on it.
			TaskbarIdentity.Initialize();
			// Marked as a background thread so it cannot keep the process alive after shutdown.
			var pinMigrationThread = new Thread(ShortcutAumidStamper.MigrateTaskbarPins) {
				IsBackground = true,
				Name = "TaskbarPinMigration"
			};
			// SetApartmentState only takes effect before Start, so this order must be kept.
			pinMigrationThread.SetApartmentState(ApartmentState.STA);
			pinMigrationThread.Start();
			// The task is awaited, so App_Startup returns at the first incomplete await inside
			// InternalStartup and its exceptions reach the dispatcher handler.
			await InternalStartup(sender, e.Args);
		}
		/// <summary>
		/// The handlers are attached before Initialize, so exceptions thrown while the container
		/// and window are built are still reported.
		/// </summary>
		protected virtual async Task InternalStartup(object sender, string[] args) {
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			Current.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
				Initialize(args);
			Log.Info("Taskbar identity: unified layout=" + TaskbarIdentity.IsUnifiedLayout + " (AUMID + pin relaunch active when true)");
			// Restores stored web view properties under the key "LoginPageProperties"; if the
			// provider resolves to null the property is set to null.
			WebViewRunningPropertiesManager.WebViewRunningProperties = Bootstrap.GetContainer().Resolve<IPersistenceProvider<WebViewRunningPropertiesEntity>>()?.Retrieve("LoginPageProperties");
			if (IsLaunchedFromUrl(args)) {
				if (args != null) {
					for (int i = 0; i < args.Length; i++) {
						string uri = args[i];
						// HasValidScheme takes uri by ref, so the string passed to ParseUriScheme
						// may differ from the raw argument.
						if (UriSchemeGateway.HasValidScheme(ref uri)) {
							Log.Debug("Launched from url");
							UriSchemeGateway manager = _windowsBootstrap.GetUriSchemeGateway();
							_startUpConfig = manager.ParseUriScheme(uri);
							// SSO resume: the auth code and state from the URI are sent to the SSO
							// server side, and this instance never shows its window.
							if (_startUpConfig.IsSsoResume()) {
								try {
									ssoAuthClient = _windowsBootstrap.GetContainer().Resolve<SSOAuthenticationClient>();
									await ssoAuthClient.Connect(_startUpConfig.SsoState, "");
									var authDetails = new SSOAuthenticationDetails();
									authDetails.AuthCode = _startUpConfig.SsoAuthCode;
									authDetails.AuthState = _startUpConfig.SsoState;
									authDetails.AuthProvider = _startUpConfig.AuthProvider;
									var result = await ssoAuthClient.SendAuthenticationDetailsAsync(authDetails);
									Log.Info($"Finished sending auth details. SSOAuthenticationServerState: {result}");
								} catch (Exception ex) {
									Log.Error($"Failed to transmit SSO auth code. {ex}");
									System.Windows.MessageBox.Show(LocalizedStrings.SSO_AUTH_REDIRECT_FAILURE_MESSAGE, LocalizedStrings.DIALOG_TITLE_ERROR, MessageBoxButton.OK, MessageBoxImage.Error);
								} finally {
									try {
										ssoAuthClient?.Disconnect();
									} catch (Exception ex) {
										Log.Error($"Failed to disconnect SSO IPC client: {ex}");
									}
									Metric.Flush();
									System.Windows.Application.Current.Shutdown();
								}
								// Returns before the container work below, so no helper, add-in or
								// window is started for an SSO resume.
								return;
							}
							// Only the first argument with a valid scheme is parsed; the arguments
							// after it are ignored.
							break;
						}
					}
				}
			} else {
				// Parses the command line again, replacing the config that Initialize already
				// built from the same arguments.
				_startUpConfig = _windowsBootstrap.GetCliGateway().ParseCliArguments(args);
			}
			var container = _windowsBootstrap.GetContainer();
			// The update helper is started only on machines that are not thin clients.
			if (!container.Resolve<IThinClient>().IsThinClient()) {
				container.Resolve<IHelperManager>().StartUpdateHelper();
			}
			container.Resolve<IAddInsManager>().SetAutoLaunch(true);
			// The window is shown before StartApplication receives the startup config.
			_mainWindow.Show();
			_startupPresenter.StartApplication(_startUpConfig);
			try {
				// MaybeShowAsync is not awaited, so this catch only sees failures from Resolve or
				// ones thrown before its first await.
				container.Resolve<ISwitchBackSurveyTrigger>().MaybeShowAsync(_startUpConfig);
			} catch (Exception ex) {
				Log.Warning("[SwitchBackSurvey] Trigger resolve/start failed: {Message}", ex.Message);
			}
		}
		/// <summary>
		/// Order of precedence: the user settings flag first, then the command line or the
		/// registry, and otherwise software rendering. With settings off, no switch and the value
		/// present, it saves IsHwAccEnabled = true.
		/// </summary>
		private void ConfigureHardwareAcceleration(ISettingsInteractor settings) {
			bool isHwAccEnabledFromRegistry = false;
			try {
				// Only checks whether the value exists; its contents are not read. A failed read
				// counts as not present.
				isHwAccEnabledFromRegistry = RegistryWorker.RegistryValueExists(RegistryRealm.HKCU, "Software\\Amazon Web Services. LLC\\Amazon WorkSpaces", "EnableHwAcc");
			} catch (Exception e) {
				Log.Error("Failed to retrieve registry key 'EnableHwAcc'. " + e.Message + " : " + e.StackTrace);
			}
			if (_isHwAccEnabledFromSettings) {
				Log.Debug("Hardware acceleration enabled from UserSettings file.");
				return;
			}
			if (_isHwAccEnabledFromCmd | isHwAccEnabledFromRegistry) {
				UserSettingsPersistenceDto userSettings = settings.GetUserSettings();
				userSettings.IsHwAccEnabled = true;
				settings.SaveSettings(userSettings);
				Log.Debug($"Hardware acceleration enabled. IsHwAccEnabledFromCmd: {_isHwAccEnabledFromCmd} IsHwAccEnabledFromRegistry: {isHwAccEnabledFromRegistry}");
			} else {
				// Sets software rendering for every WPF window in the process. The enabled
				// branches leave the WPF default rendering in place.
				RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
				Log.Debug("Hardware acceleration disabled by default.");
			}
		}
		private bool IsLaunchedFromUrl(string[] args) {
			// For example ["--URI", "x"] gives true, while an empty array or null gives false,
			// because args?.Length is then 0 or null.
			return args?.Length > 0 && URL_LAUNCH_ARG.Equals(args[0], StringComparison.OrdinalIgnoreCase);
		}
		public void App_Exit(object sender, ExitEventArgs e) {
			if (_windowsBootstrap == null || _windowsBootstrap.GetContainer() == null) {
				return;
			}
			try {
				// Steps run in a fixed order: health check, metrics, add-in exit notice, SSO
				// disconnect, window manager.
				_windowsBootstrap.GetContainer().Resolve<IHealthCheckInteractor>().Stop();
			} catch (Exception ex) {
				Log.Error($"App_Exit: failed to stop health check: {ex}");
			}
			try {
				Metric.Flush();
			} catch (Exception ex) {
				Log.Error("Failed to flush metrics: ", ex);
			}
			try {
				_windowsBootstrap.GetContainer().Resolve<IAddInsManagerNotifier>().NotifyApplicationExit(this);
			} catch (Exception ex) {
				Log.Error($"App_Exit: failed to notify add-ins: {ex}");
			}
			try {
				ssoAuthClient?.Disconnect();
			} catch (Exception ex) {
				Log.Error($"App_Exit: failed to disconnect SSO IPC client: {ex}");
			}
			try {
				_windowsBootstrap.GetContainer().Resolve<IWindowManager>()?.Exit();
			} catch (Exception ex) {
				Log.Error($"App_Exit: windowManager.Exit() failed: {ex}");
			}
			Log.Debug("App Exit with Code: " + e?.ApplicationExitCode);
			try {
				// Waits one second after the cleanup steps before the hard kill below.
				Thread.Sleep(1000);
			} catch {
			}
			Log.Debug("Killing the current Process");
			// Kill ends the process at once, so no normal teardown runs after this line.
			Process.GetCurrentProcess().Kill();
		}
		/// <summary>
		/// Initializes the application.
		/// </summary>
		private void Initialize(string[] args) {
			// The window must exist first, because the bootstrap is built around it.
			_mainWindow = new MainWindow();
			_windowsBootstrap = CreateContainer(_mainWindow);
			Bootstrap = _windowsBootstrap; // Store the container for later access.
			Log.SetUp(LogLevel.Debug);
			// Keeps logs for 30 days and caps the directory at 1,048,576,000 bytes (1000 MiB).
			Log.CleanUpLogs(numberOfDaysToKeepLogs: 30, maxDirectorySizeInByte: 1_048_576_000, true);
			Log.Info("Target framework " + RuntimeInformation.FrameworkDescription);
			IPerformanceCounter perfCounter = _windowsBootstrap.GetContainer().Resolve<IPerformanceCounter>();
			// The performance counter is set up on the thread pool, and startup does not wait for
			// it.
			Task.Run(() =>
			{
				perfCounter?.Initialize();
			});
			DesktopSettingsMigrator migratorService = _windowsBootstrap.GetContainer().Resolve<DesktopSettingsMigrator>();
			// Legacy migration runs before GetUserSettings, so the settings read next already
			// include the migrated values.
			migratorService.MigrateLegacySettings();
			ISettingsInteractor settings = _windowsBootstrap.GetContainer().Resolve<ISettingsInteractor>();
			UserSettingsPersistenceDto userSettings = settings.GetUserSettings();
			migratorService.MigrateSettings(userSettings);
			_isHwAccEnabledFromSettings = settings.GetHwAccSetting();
			_windowsBootstrap.GetContainer().Resolve<ILocalizationManager>().Locale = settings.GetUserSettings().Locale;
		// Hook that runs after the container is set up but before the shell view model and
		// presenter are wired to each other.
		PostContainerCreation();
		ShellViewModel viewModel = _windowsBootstrap.GetShellViewModel();
		ShellPresenter presenter = _windowsBootstrap.GetShellPresenter();
		viewModel.SetPresenter(presenter);
		presenter.SetInput(viewModel);
		_mainWindow.DataContext = viewModel;
			// The command line switch for hardware acceleration is only read on non-URL launches,
			// so URL launches depend on the settings or the registry alone.
			if (!IsLaunchedFromUrl(args)) {
				Log.Debug("Launched from cli");
				_startUpConfig = _windowsBootstrap.GetCliGateway().ParseCliArguments(args);
				_isHwAccEnabledFromCmd = _windowsBootstrap.GetCliGateway().EnableHwAcc;
			}
			// Runs before InternalStartup shows the main window, so the render mode is fixed
			// before anything is drawn.
			ConfigureHardwareAcceleration(settings);
			_startupPresenter = _windowsBootstrap.GetStartupPresenter();
			// On URL launches _startUpConfig is not parsed until later in InternalStartup, so here
			// it is still null.
			_startupPresenter.PerformStartupActions(_startUpConfig);
		}
		protected virtual WindowsBootstrap CreateContainer(MainWindow mainWindow) {
			// Overridable factory; the default builds the bootstrap from the _mainWindow field.
			return new WindowsBootstrap(_mainWindow);
		}
		protected virtual void PostContainerCreation() {
		}
		/// <summary>
		/// The last exception reported through the AppDomain handler, used to skip repeats.
		/// </summary>
		private Exception? AppDomainLastReported;

		/// <summary>
		/// Two exceptions count as the same when their message, stack trace and type all match. A
		/// new exception object with identical details is therefore skipped.
		/// </summary>
		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
			Exception? exception = e.ExceptionObject as Exception;
			if (exception == null) {
				Log.Warning("CurrentDomain_UnhandledException: e.ExceptionObject is null");
				return;
			}
			// deduplication: same handler may fire twice for the same exception
			if (AppDomainLastReported != null && exception.Message == AppDomainLastReported.Message && exception.StackTrace == AppDomainLastReported.StackTrace && exception.GetType() == AppDomainLastReported.GetType()) {
				return;
			}
			AppDomainLastReported = exception;
			ReportUnhandledException(exception, isAppDomain: true);
		}
		/// <summary>
		/// The last exception reported through the dispatcher handler, kept apart from the
		/// AppDomain record.
		/// </summary>
		private Exception? DispatcherLastReported;

		/// <summary>
		/// The event is not marked Handled here, so WPF's default handling of the exception still
		/// goes ahead after the report.
		/// </summary>
		private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
			Exception? exception = e.Exception;
			if (exception == null) {
				Log.Warning("Dispatcher_UnhandledException: e.Exception is null");
				return;
			}
			// deduplication: same handler may fire twice for the same exception
			if (DispatcherLastReported != null && exception.Message == DispatcherLastReported.Message && exception.StackTrace == DispatcherLastReported.StackTrace && exception.GetType() == DispatcherLastReported.GetType()) {
				return;
			}
			DispatcherLastReported = exception;
			ReportUnhandledException(exception, isAppDomain: false);
		}
		private void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e) {
			Log.Error("TaskScheduler_UnobservedTaskException  " + e.Exception.ToString());
			// Marking it observed stops the runtime from escalating it further. Such exceptions
			// are only logged and never sent to the crash reporter.
			e.SetObserved();
		}
		/// <summary>
		/// Attempts to resolve IDevice and Region from the bootstrap container, then
		/// delegates to <see cref="UnhandledExceptionHandler.Report"/>.
		/// Resolution is best-effort
		/// </summary>
		private void ReportUnhandledException(Exception ex, bool isAppDomain) {
			IDevice? device = null;
			Region? currentRegion = null;
			// _windowsBootstrap may not be initialized yet in very early startup,
			// in that case we still report the crash with null metadata.
			if (_windowsBootstrap != null) {
				try {
					device = _windowsBootstrap.GetContainer().Resolve<IDevice>();
					currentRegion = _windowsBootstrap.GetContainer().Resolve<ISettingsInteractor>().GetCurrentRegion();
				} catch {
					// keep null
				}
			}
			// Both handlers report with isCrash true. Device and region stay null if the bootstrap
			// is missing or either resolve throws.
			UnhandledExceptionHandler.Report(ex, DeviceType.WorkSpacesSingularityWindows, device, currentRegion, isCrash: true, isAppDomain);
		}
	}
} // namespace WorkSpacesClient.Windows
