/*
 * Starts a remote streaming session through the DCV SDK from broker allocate and authenticate
 * results, then tracks that session until it disconnects. Launch checks the allocate response,
 * resolves an auth token, filters and converts the broker endpoints, builds a SessionConfiguration
 * from user settings plus overlay presenters, and starts the SDK connect in the background.
 * OnSessionStartCompleted reports the outcome through events and starts a heartbeat for some auth
 * providers. The session handle, heartbeat, settings presenter and pending disconnect details are
 * fields taken with Interlocked.Exchange, so Stop, OnDisconnected and the failure paths each
 * release them only once. The constructor routes SDK log output to a dedicated logger, and a
 * nested manager writes settings changed in-session back to the settings service and saves them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using DcvWpf;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Presenters;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming
{
    /// <summary>
    /// Holds the state of one session at a time. Each Launch overwrites the context, registration
    /// code and region key that the heartbeat later reads, and a successful connect overwrites the
    /// session handle.
    /// </summary>
    public class DcvSessionLauncher
    {
        /// <summary>
        /// Broker transport strings are compared case-insensitively in FilterToTcpEndpoints and
        /// TryMapTransport. "TCP" becomes the SDK's WebSocket transport and "QUIC" becomes QUIC.
        /// </summary>
        private const string EndpointTransportTcp = "TCP";
        private const string EndpointTransportQuic = "QUIC";

        /// <summary>
        /// Used for the launcher's own messages, while _dcvLogger below receives only the SDK's log
        /// lines forwarded through LogAtDcvLevel.
        /// </summary>
        private readonly Amazon.CalmeNix.ILogger _logger;
        private readonly Amazon.CalmeNix.ILogger _dcvLogger;
        private readonly IReadOnlyList<string> _passThroughCliArgs;
        private readonly IMetricsSink _metricsSink;
        private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ISettingsService _settingsService;
        /// <summary>
        /// StartHeartbeat calls this with the session context, the registration code and the
        /// resolved region key, in that order.
        /// </summary>
        private readonly Func<BrokerAuthenticationContext, string, string, IHeartbeatComponent> _heartbeatFactory;
        private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.IEndpointBuilder _endpointBuilder;
        private readonly EUCRemoteDesktopLib.Services.IServiceFactory _serviceFactory;
        private readonly WorkspaceSelfService _workspaceSelfService;
        private readonly IApertureClient _apertureClient;
        private readonly IFeedbackService _feedbackService;
        private readonly IRegistrationStore _registrationStore;
        private readonly OnDemandUploadOrchestrator _onDemandOrchestrator;
        private readonly ILocalizationManager _localization;
        private readonly IDeviceIdentity _deviceIdentity;
        private readonly IProcessMetrics _processMetrics;

        /// <summary>
        /// Set only when the SDK connect succeeds. Stop and OnDisconnected both clear it with
        /// Interlocked.Exchange, so at most one caller receives the live handle.
        /// </summary>
        private ISessionHandle _sessionHandle;
        private IHeartbeatComponent _heartbeatComponent;
        /// <summary>
        /// Assigned in CreateServiceCommands during Launch. ReleaseSettingsPresenter takes it and
        /// closes its popups when the connect fails, is cancelled, or the session disconnects.
        /// </summary>
        private SettingsPresenter _activeSettingsPresenter;
        /// <summary>
        /// This field and the next two are written at the start of every Launch. StartHeartbeat and
        /// CreateServiceCommands read them later, after the connect finishes.
        /// </summary>
        private BrokerAuthenticationContext _sessionContext;
        private string _registrationCode;
        private string _resolvedRegionKey;
        /// <summary>
        /// Stop writes this before stopping the handle, and OnDisconnected takes it once so the
        /// self-service details reach SessionDisconnected. It stays null for a plain Stop.
        /// </summary>
        private SelfServiceDisconnectInfo _pendingSelfServiceStop;
        /// <summary>
        /// OnHeartbeatFailed writes this before it calls Stop. OnDisconnected takes it once and
        /// passes it in the disconnect event args.
        /// </summary>
        private string _pendingHeartbeatFailureReason;

        /// <summary>
        /// Information captured at the last launch attempt. Null until Launch() has
        /// built it.
        /// </summary>
        internal Dictionary<string, string> LastSessionInformation { get; private set; }

        /// <summary>
        /// Builds a workspace information map from the StreamableResource and
        /// registration code before the session is launched.
        /// </summary>
        /// <param name="resource">The streamable resource to extract info from.</param>
        /// <param name="registrationCode">The registration code for the workspace.</param>
        /// <param name="workspaceFriendlyName">Workspace friendly name for display (optional).</param>
        /// <param name="username">The username of the current user (optional).</param>
        /// <param name="sessionHistoryProvider">Session history provider for reading session history (optional).</param>
        /// <returns>A dictionary of workspace information key-value pairs.</returns>
        internal Dictionary<string, string> BuildPreSessionWorkspaceInfo(
            StreamableResource resource, string registrationCode, string workspaceFriendlyName, string username,
            ISessionHistoryProvider sessionHistoryProvider)
        {
            // A key is added only when its value is non-empty, so missing data leaves keys out
            // instead of storing blank values. The key names match those written by
            // BuildSessionInformation, except that there is no Status here, so consumers can read
            // either map the same way.
            var workspaceInfo = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(username))
            {
                workspaceInfo["Username"] = username;
            }

            // The name comes from the friendly name, then the details' WorkSpaceName, then
            // ResourceName. The ?? operator skips only null, so an empty friendly name still wins.
            // For example, friendly name "" with ResourceName "ws1" yields "", and the check below
            // then leaves the name out.
            var workspaceName = workspaceFriendlyName ?? resource.ResourceDetails?.WorkSpaceName ?? resource.ResourceName;
            if (!string.IsNullOrEmpty(workspaceName))
            {
                workspaceInfo["WorkSpace Name"] = workspaceName;
            }

            if (!string.IsNullOrEmpty(resource.ResourceId))
            {
                workspaceInfo["WorkSpace ID"] = resource.ResourceId;
            }

            var ipAddress = resource.ResourceDetails?.IpAddress;
            if (!string.IsNullOrEmpty(ipAddress))
            {
                workspaceInfo["WorkSpace IP Address"] = ipAddress;
            }

            var computeType = resource.ResourceDetails?.ComputeType;
            if (!string.IsNullOrEmpty(computeType))
            {
                // Uses the same display formatter as BuildSessionInformation, so the pre-session
                // and in-session views show the compute type identically.
                workspaceInfo["Compute Type"] = FormatComputeType(computeType);
            }

            if (!string.IsNullOrEmpty(registrationCode))
            {
                workspaceInfo["Registration Code"] = registrationCode;
            }

            // The region is derived by parsing the registration code. When the parser returns null
            // or empty, the Region key is left out.
            if (!string.IsNullOrEmpty(registrationCode))
            {
                var region = DeriveRegionFromRegistrationCode(registrationCode);
                if (!string.IsNullOrEmpty(region))
                {
                    workspaceInfo["Region"] = region;
                }
            }

            // Capture Protocol from the most recent launch, if any prior launch exists.
            if (LastSessionInformation != null
                && LastSessionInformation.TryGetValue("Protocol", out var protocol)
                && !string.IsNullOrEmpty(protocol))
            {
                // Endpoints are not known before launch, so Protocol can only be copied from the
                // map that an earlier Launch stored. On the first launch in this instance, no
                // Protocol key is written.
                workspaceInfo["Protocol"] = protocol;
            }

            // Get Client Device ID
            try
            {
                // The extraction is used here only for the client device ID. An exception is
                // logged as a warning, and the map is still returned without that key.
                var infoForDevice = _workspaceSelfService.ExtractWorkspaceInfo(resource);
                if (!string.IsNullOrEmpty(infoForDevice.ClientDeviceId))
                {
                    workspaceInfo["Client Device ID"] = infoForDevice.ClientDeviceId;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("[DcvSessionLauncher] BuildPreSessionWorkspaceInfo — failed to get device ID: {Error}", ex.Message);
            }

            // Get session history
            try
            {
                // A null provider leaves sessions null, and the pattern check then skips it. The
                // list is serialized to a JSON string because every map value must be a string.
                var sessions = sessionHistoryProvider?.GetRecentSessions();
                if (sessions is { Count: > 0 })
                {
                    var sessionHistoryJson = System.Text.Json.JsonSerializer.Serialize(sessions);
                    workspaceInfo["Recent Sessions"] = sessionHistoryJson;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("[DcvSessionLauncher] BuildPreSessionWorkspaceInfo — failed to get session history: {Error}", ex.Message);
            }

            _logger.Info("[DcvSessionLauncher] BuildPreSessionWorkspaceInfo: Total fields populated={Count}", workspaceInfo.Count);

            return workspaceInfo;
        }

        /// <summary>
        /// Raised from OnDisconnected with the reason name, any self-service stop info, the
        /// application-shutdown flag and any heartbeat failure reason.
        /// </summary>
        public event EventHandler<SessionDisconnectedEventArgs> SessionDisconnected;

        /// <summary>
        /// Raised from the Start continuation, which is scheduled on TaskScheduler.Default, so
        /// handlers run off the UI thread and must marshal any WPF work to the dispatcher.
        /// </summary>
        public event EventHandler<ConnectionFailureReason> SessionConnectionFailed;

        /// <summary>
        /// Raised when the DCV session has connected successfully.
        /// </summary>
        public event EventHandler SessionConnected;

        /// <summary>
        /// Every parameter is null-checked before it is stored. appDataPaths is not kept and is
        /// used only to place the SDK log directory.
        /// </summary>
        public DcvSessionLauncher(
            Amazon.CalmeNix.ILogger logger,
            Amazon.CalmeNix.ILogger dcvLogger,
            IReadOnlyList<string> passThroughCliArgs,
            IMetricsSink metricsSink,
            RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ISettingsService settingsService,
            Func<BrokerAuthenticationContext, string, string, IHeartbeatComponent> heartbeatFactory,
            WorkspaceSelfService workspaceSelfService,
            RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.IEndpointBuilder endpointBuilder,
            EUCRemoteDesktopLib.Services.IServiceFactory serviceFactory,
            ILocalizationManager localization,
            IDeviceIdentity deviceIdentity,
            IApertureClient apertureClient,
            IFeedbackService feedbackService,
            IRegistrationStore registrationStore,
            OnDemandUploadOrchestrator onDemandOrchestrator,
            IAppDataPaths appDataPaths,
            IProcessMetrics processMetrics)
        {
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(dcvLogger, nameof(dcvLogger));
            ThrowIf.Argument.IsNull(passThroughCliArgs, nameof(passThroughCliArgs));
            ThrowIf.Argument.IsNull(metricsSink, nameof(metricsSink));
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(heartbeatFactory, nameof(heartbeatFactory));
            ThrowIf.Argument.IsNull(workspaceSelfService, nameof(workspaceSelfService));
            ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(apertureClient, nameof(apertureClient));
            ThrowIf.Argument.IsNull(feedbackService, nameof(feedbackService));
            ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));
            ThrowIf.Argument.IsNull(onDemandOrchestrator, nameof(onDemandOrchestrator));
            ThrowIf.Argument.IsNull(localization, nameof(localization));
            ThrowIf.Argument.IsNull(deviceIdentity, nameof(deviceIdentity));
            ThrowIf.Argument.IsNull(appDataPaths, nameof(appDataPaths));
            ThrowIf.Argument.IsNull(processMetrics, nameof(processMetrics));
            _logger = logger;
            _dcvLogger = dcvLogger;
            _passThroughCliArgs = passThroughCliArgs;
            _metricsSink = metricsSink;
            _settingsService = settingsService;
            _heartbeatFactory = heartbeatFactory;
            _workspaceSelfService = workspaceSelfService;
            _endpointBuilder = endpointBuilder;
            _serviceFactory = serviceFactory;
            _apertureClient = apertureClient;
            _feedbackService = feedbackService;
            _registrationStore = registrationStore;
            _onDemandOrchestrator = onDemandOrchestrator;
            _localization = localization;
            _deviceIdentity = deviceIdentity;
            _processMetrics = processMetrics;

            // Route the DCV SDK's internal logging into the DCV log file.
            Dcv.LogHandler = (time, level, domain, exception, message, parameters) =>
            {
                var formatted = SubstituteParameters(message, parameters);
                var logEntry = FormatDcvLogMessage(domain, exception, formatted);
                LogAtDcvLevel(level, logEntry);
            };
            // SDK log files go to a "logs\dcv" subfolder under the application data folder.
            Dcv.LogDirectory = System.IO.Path.Combine(appDataPaths.AppDataFolder, "logs", "dcv");
        }

        /// <summary>
        /// Fills the SDK's positional placeholders using the invariant culture. For example,
        /// "x={0}" with [5] gives "x=5". A bad template such as "x={1}" with only one argument
        /// throws FormatException, and the raw message is then logged unchanged, so a malformed SDK
        /// message still gets logged.
        /// </summary>
        private static string SubstituteParameters(string message, object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
            {
                return message;
            }
            try
            {
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, message, parameters);
            }
            catch (FormatException)
            {
                return message;
            }
        }

        /// <summary>
        /// Extracts credentials, builds the DCV session configuration and kicks off
        /// the engine connect in the background. Returns <see cref="LaunchResult.Success"/>
        /// immediately; the connect outcome is delivered via <see cref="SessionConnected"/>
        /// or <see cref="SessionConnectionFailed"/>.
        /// </summary>
        public LaunchResult Launch(
            AllocateResourceResult allocateResult,
            AuthenticateResult authenticateResult,
            StreamableResource resource,
            BrokerAuthenticationContext sessionContext,
            string registrationCode,
            string windowTitle = null,
            string workspaceFriendlyName = null,
            string username = null,
            string resolvedRegionKey = null,
            string contactSupportUrl = null,
            string contactSupportEmail = null,
            System.Threading.CancellationToken cancelToken = default)
        {
            // Only these four inputs are rejected when null. An empty registration code passes and
            // simply omits the code-based fields later.
            ThrowIf.Argument.IsNull(allocateResult, nameof(allocateResult));
            ThrowIf.Argument.IsNull(authenticateResult, nameof(authenticateResult));
            ThrowIf.Argument.IsNull(sessionContext, nameof(sessionContext));
            ThrowIf.Argument.IsNull(registrationCode, nameof(registrationCode));

            // These are stored before any validation, so a launch that fails early still replaces
            // the values from a previous launch.
            _sessionContext = sessionContext;
            _registrationCode = registrationCode;
            _resolvedRegionKey = resolvedRegionKey;

            // Extract DCV session ID
            if (allocateResult.Response is not DcvAllocatedResourceResponse dcvResponse)
            {
                _logger.Error("[DcvSessionLauncher] AllocateResource response is not a DcvAllocatedResourceResponse");
                EmitPrepareResourceFault(LaunchResult.MissingAllocateResponse);
                return LaunchResult.MissingAllocateResponse;
            }
            var dcvSessionId = dcvResponse.DcvSessionId;
            if (string.IsNullOrWhiteSpace(dcvSessionId))
            {
                _logger.Error("[DcvSessionLauncher] DcvSessionId is null or empty");
                EmitPrepareResourceFault(LaunchResult.MissingDcvSessionId);
                return LaunchResult.MissingDcvSessionId;
            }

            // Resolve auth token
            var authToken = ResolveAuthToken(dcvResponse, authenticateResult);
            if (authToken == null)
            {
                _logger.Error("[DcvSessionLauncher] Unable to resolve auth token for DCV session");
                EmitPrepareResourceFault(LaunchResult.MissingAuthToken);
                return LaunchResult.MissingAuthToken;
            }

            // Build endpoints
            var proxySettings = _settingsService.GetConnectionSettings();
            var useTcpOnly = proxySettings.UseTCPOnlyForWSP;
            var useDualStackIPv6 = proxySettings.UseDualStackIPv6;

            var filteredEndpoints = useTcpOnly
                ? FilterToTcpEndpoints(dcvResponse.ExtendedDCVEndpoints)
                : dcvResponse.ExtendedDCVEndpoints ?? new List<ExtendedDCVEndpoint>();

            // With dual stack off, only endpoints marked IPv4 are kept. Entries with any other
            // ipVersion value are dropped too, even though the converter would have mapped them to
            // Auto.
            if (!useDualStackIPv6)
            {
                filteredEndpoints = filteredEndpoints
                    .Where(e => e.ipVersion == DCVEndpointIpVersionType.IPv4)
                    .ToList();
            }

            // ConvertEndpoints also drops entries with an unknown transport or bad ports. This
            // single check therefore covers an empty broker list, a list removed entirely by the
            // filters, and a list whose entries were all rejected.
            var endpoints = ConvertEndpoints(filteredEndpoints);
            if (endpoints.Length == 0)
            {
                _logger.Error("[DcvSessionLauncher] No endpoints available for DCV session");
                EmitPrepareResourceFault(LaunchResult.MissingEndpoints);
                return LaunchResult.MissingEndpoints;
            }

            // Build SessionConfiguration and apply user settings
            var rendererType = default(RendererType);
            var rendererTypeStr = rendererType.ToString();
            _logger.Info("[DcvSessionLauncher] Starting DCV session — GatewaySessionId: {GatewaySessionId}, UseTcpOnly: {UseTcpOnly}, UseDualStackIPv6: {UseDualStackIPv6}, RendererType: {RendererType}, EndpointCount: {Count}",
                dcvSessionId, useTcpOnly, useDualStackIPv6, rendererTypeStr, endpoints.Length);

            var theme = _settingsService.Settings.Theme;
            // The window title falls back to the resource ID, and then to an empty string when
            // that is null as well.
            var windowTitleText = string.IsNullOrWhiteSpace(windowTitle) ? resource.ResourceId ?? "" : windowTitle;
            _logger.Info("[DcvSessionLauncher] Session UI — Theme: {Theme}, WindowTitle: {WindowTitle}, ResourceId: {ResourceId}", theme, windowTitleText, resource.ResourceId);

            var dcvSessionConfiguration = new SessionConfiguration
            {
                RendererType = rendererTypeStr,
                WindowTitle = windowTitleText,
                ProductDisplayName = "Amazon WorkSpaces",
                ProductIconKey = "icon-workspaces",
                Theme = theme,
                Locale = _settingsService.Settings.Locale,
                AttachAudioInDevice = _settingsService.Settings.AttachAudioInDevice,
                AttachAudioOutDevice = _settingsService.Settings.AttachAudioOutDevice,
                PreferredWebcamDeviceName = _settingsService.Settings.PreferredWebcamDeviceName,
                AttachPreferredWebcamDevice = _settingsService.Settings.AttachPreferredWebcamDevice,
                Fullscreen = _settingsService.Settings.Fullscreen,
                WindowMaximized = _settingsService.Settings.WindowMaximized,
                WindowRestoreBounds = _settingsService.Settings.WindowRestoreBounds,

                // Fullscreen multi-monitor
                FullscreenModePreference = _settingsService.Settings.FullscreenMode switch
                {
                    FullscreenMode.FullscreenCurrentDisplay => "fullscreen-current",
                    FullscreenMode.FullscreenAllDisplays => "fullscreen-all",
                    FullscreenMode.FullscreenSelectedDisplays => "fullscreen-selected",
                    _ => "fullscreen-current"
                },
                SelectedMonitorDeviceIds = string.Join(";", _settingsService.Settings.SelectedMonitorDeviceIds),

                // Display scaling — map EnableHighDpi toggle to SDK ScalingMode
                // "noscaling" = high DPI rendering enabled, "scaling" = backend downsamples
                ScalingMode = _settingsService.Settings.EnableHighDpi ? "noscaling" : "scaling",

                // Disconnect confirmation
                ShowDisconnectConfirmation = _settingsService.Settings.ShowDisconnectConfirmation,

                // Exit confirmation
                ShowExitConfirmation = _settingsService.Settings.ShowExitConfirmation,

                // Toolbar pinning
                EnableFullscreenGrip = _settingsService.Settings.ToolbarPinned,

                // Window placement persistence (null-safe: missing values default to 0)
                SavedWindowLeft = _settingsService.Settings.SavedWindowLeft ?? 0,
                SavedWindowTop = _settingsService.Settings.SavedWindowTop ?? 0,
                SavedWindowWidth = _settingsService.Settings.SavedWindowWidth ?? 0,
                SavedWindowHeight = _settingsService.Settings.SavedWindowHeight ?? 0,
                SavedWindowState = _settingsService.Settings.SavedWindowState ?? "normal",
            };

            // Capture main window position for session window launch positioning
            var mainWindow = System.Windows.Application.Current?.MainWindow;
            if (mainWindow != null && mainWindow.IsLoaded)
            {
                dcvSessionConfiguration.PreferredLaunchPosition = new System.Windows.Point(
                    mainWindow.Left + mainWindow.ActualWidth / 2,
                    mainWindow.Top + mainWindow.ActualHeight / 2);
            }

            // Logs the three values that were mapped from enums or lists, so the mapped strings
            // can be checked in the log.
            _logger.Info("[DcvSessionLauncher] SessionConfiguration — FullscreenModePreference: {Preference}, SelectedMonitorDeviceIds: {Monitors}, ScalingMode: {Scaling}",
                dcvSessionConfiguration.FullscreenModePreference,
                dcvSessionConfiguration.SelectedMonitorDeviceIds,
                dcvSessionConfiguration.ScalingMode);

            // Build session information for the Help > About dialog
            var sessionInfo = BuildSessionInformation(
                ExtractWorkspaceInfoWithLogging(resource),
                registrationCode, workspaceFriendlyName, endpoints,
                username: username);
            LastSessionInformation = sessionInfo;

            // Create workspace info presenter for the in-session overlay
            var workspaceInfoPresenter = new InSessionWorkspaceInfoPresenter(sessionInfo, dcvSessionId);

            // Create help presenters for in-session overlay buttons
            var aboutPresenter = new InSessionAboutPresenter();
            // Registered region from the registration store
            var registeredRegion = _registrationStore.GetCurrentRegistration()?.RegionKey;
            var feedbackPresenter = new InSessionFeedbackPresenter(_apertureClient, _feedbackService, registeredRegion, dcvSessionId);

            // The SDK invokes OnDisconnected and OnIdleWarning as callbacks.
            // CreateServiceCommands, called while this initializer runs, also installs
            // _activeSettingsPresenter as a side effect. The persistence manager shares
            // dcvSessionConfiguration, so changes the SDK makes to it can be written back to
            // settings.
            var sessionParameters = new SessionParameters
            {
                Endpoints = endpoints,
                SessionID = dcvSessionId,
                AuthenticationToken = authToken,
                DisconnectedCallback = OnDisconnected,
                IdleWarningCallback = OnIdleWarning,
                Configuration = dcvSessionConfiguration,
                ConfigurationPersistenceManager = new SettingsPersistenceManager(dcvSessionConfiguration, _settingsService, _logger),
                ServiceCommandHandler = CreateServiceCommands(resource, authenticateResult, registrationCode, dcvSessionConfiguration),
                WorkspaceInfoPresenter = workspaceInfoPresenter,
                AboutPresenter = aboutPresenter,
                SessionInformation = sessionInfo,
                FeedbackPresenter = feedbackPresenter,
                UserGuideUrl = "https://docs.example/workspaces/latest/userguide/workspaces-windows-client.html",
                ContactSupportUrl = contactSupportUrl,
                ContactSupportEmail = contactSupportEmail,
                Telemetry = new DcvSessionTelemetryAdapter(_metricsSink, _logger, _processMetrics)
            };

            // Apply passthrough command line arguments to the DCV session parameters.
            try
            {
                // The mapper runs after every field is set, so any field it writes replaces the
                // value built above. If it throws, the launch continues with the parameters as
                // built.
                DcvArgumentMapper.Apply(_passThroughCliArgs, sessionParameters);
            }
            catch (Exception ex)
            {
                _logger.Warning("Failed to apply command line parameters to DCV: {0}", ex.Message);
            }

            // Start the SDK connect and return immediately. The continuation surfaces
            // connect success (via SessionConnected) or connect failure (via
            // SessionConnectionFailed) without blocking the caller.
            DcvSession.Start(sessionParameters, cancelToken)
                .ContinueWith(
                    t => OnSessionStartCompleted(t),
                    TaskScheduler.Default);

            _metricsSink.Record("PrepareResource", "Success", 1, null);
            return LaunchResult.Success;
        }

        /// <summary>
        /// Continuation for <see cref="DcvSession.Start"/>. On success the heartbeat is
        /// started and <see cref="SessionConnected"/> is raised. On failure
        /// <see cref="SessionConnectionFailed"/> is raised.
        /// </summary>
        private void OnSessionStartCompleted(Task<DcvStartResult> completedTask)
        {
            // A faulted or cancelled task counts as unsuccessful. Flatten merges nested
            // AggregateExceptions into one. A cancelled task has no exception, so "Unknown" is
            // logged. Both cases raise ConnectionFailed.
            if (!completedTask.IsCompletedSuccessfully)
            {
                var aggregate = completedTask.Exception?.Flatten();
                _logger.Error("[DcvSessionLauncher] DCV SDK threw exception in DcvSession.Start: {Error}",
                    aggregate?.ToString() ?? "Unknown");
                ReleaseSettingsPresenter();
                SessionConnectionFailed?.Invoke(this, ConnectionFailureReason.ConnectionFailed);
                return;
            }

            var dcvResult = completedTask.Result;
            _logger.Info("[DcvSessionLauncher] DcvSession.Start completed - ConnectionFailureReason: {Reason}, HandlePresent: {HasHandle}",
                dcvResult.ConnectionFailureReason, dcvResult.Handle != null);

            // After an SDK-reported cancel, only the settings presenter is released, and neither
            // connect event is raised.
            if (dcvResult.ConnectionFailureReason == ConnectionFailureReason.SdkCancelled)
            {
                _logger.Info("[DcvSessionLauncher] DCV session launch cancelled by consumer");
                ReleaseSettingsPresenter();
                return;
            }

            // Success requires both a None reason and a handle. A None reason with a null handle
            // falls to the else branch and raises SessionConnectionFailed with reason None.
            if (dcvResult.ConnectionFailureReason == ConnectionFailureReason.None
                && dcvResult.Handle is not null)
            {
                _sessionHandle = dcvResult.Handle;
                _logger.Info("[DcvSessionLauncher] DCV session connected successfully");

                // The cached status may be stale from an earlier launch attempt. Since
                // the session just connected, the workspace is healthy.
                if (LastSessionInformation != null
                    && LastSessionInformation.TryGetValue("StatusRaw", out var rawStatus)
                    && rawStatus != "WORKSPACE_STATE_HEALTHY")
                {
                    _logger.Info("[DcvSessionLauncher] Correcting stale status in SessionInformation: {OldStatus} → WORKSPACE_STATE_HEALTHY", rawStatus);
                    LastSessionInformation["Status"] = FormatWorkspaceStatus("WORKSPACE_STATE_HEALTHY");
                    LastSessionInformation["StatusRaw"] = "WORKSPACE_STATE_HEALTHY";
                }

                // Start heartbeat only after the session has actually connected.
                if (ShouldStartHeartbeat(_sessionContext))
                {
                    StartHeartbeat();
                }

                // Raised on the thread-pool continuation thread after the handle and the heartbeat
                // are in place.
                SessionConnected?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                _logger.Error("[DcvSessionLauncher] DCV session failed to connect - Reason: {Reason}",
                    dcvResult.ConnectionFailureReason);
                ReleaseSettingsPresenter();
                SessionConnectionFailed?.Invoke(this, dcvResult.ConnectionFailureReason);
            }
        }

        /// <summary>
        /// Interlocked.Exchange hands the presenter to only the first caller. Repeated calls from
        /// the failure, cancel and disconnect paths then see null and do nothing.
        /// </summary>
        private void ReleaseSettingsPresenter()
        {
            // Close any settings popup windows that may have opened before the session failed
            var presenter = System.Threading.Interlocked.Exchange(ref _activeSettingsPresenter, null);
            presenter?.CloseAllPopups();
        }

        /// <summary>
        /// For example, LaunchResult.MissingEndpoints is recorded with ErrorCode "MissingEndpoints"
        /// and a count of 1.
        /// </summary>
        private void EmitPrepareResourceFault(LaunchResult result)
        {
            _metricsSink.Record("PrepareResource", "Fault", 1, new Dictionary<string, string>
            {
                ["ErrorCode"] = result.ToString()
            });
        }

        /// <summary>
        /// Stops the active DCV session and releases native resources.
        /// </summary>
        public void Stop()
        {
            // A plain stop with no self-service info. OnHeartbeatFailed also uses this overload.
            Stop(null);
        }

        public void Stop(SelfServiceDisconnectInfo selfServiceInfo)
        {
            // Stopping the heartbeat first detaches OnHeartbeatFailed, so a heartbeat failure
            // during teardown cannot call Stop again.
            StopHeartbeat();

            try
            {
                // Taking the handle makes repeated stops harmless. A second Stop, or a Stop after
                // OnDisconnected has cleared the handle, only logs a warning.
                var handle = System.Threading.Interlocked.Exchange(ref _sessionHandle, null);
                if (handle == null)
                {
                    _logger.Warning("[DcvSessionLauncher] Stop called but no active session handle");
                    return;
                }

                // Store self-service info for OnDisconnected to include in SessionDisconnected event
                _pendingSelfServiceStop = selfServiceInfo;

                handle.Stop();
                _logger.Info("[DcvSessionLauncher] DCV session stopped - SelfService: {IsSelfService}", selfServiceInfo != null);
            }
            catch (Exception ex)
            {
                _logger.Error("[DcvSessionLauncher] Error stopping DCV session: {Error}", ex.Message);
            }
        }

        /// <summary>
        /// Extracts workspace information via the injected WorkspaceSelfService.
        /// </summary>
        private WorkspaceInfo ExtractWorkspaceInfoWithLogging(StreamableResource resource)
        {
            _logger.Info("[DcvSessionLauncher] ExtractWorkspaceInfo: using WorkspaceSelfService (DI)");
            return _workspaceSelfService.ExtractWorkspaceInfo(resource);
        }

        /// <summary>
        /// Builds a dictionary of workspace information fields for the Help > About dialog.
        /// Combines data from the WorkspaceInfo (extracted from resource) with registration code,
        /// endpoint details, and client device ID.
        /// </summary>
        private Dictionary<string, string> BuildSessionInformation(
            WorkspaceInfo wsInfo,
            string registrationCode,
            string workspaceFriendlyName,
            DcvWpf.SessionEndpoint[] endpoints,
            string username = null)
        {
            var info = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(username))
            {
                info["Username"] = username;
            }

            // Workspace Name
            if (!string.IsNullOrEmpty(workspaceFriendlyName ?? wsInfo.WorkspaceName))
                info["WorkSpace Name"] = workspaceFriendlyName ?? wsInfo.WorkspaceName;

            // Workspace ID
            if (!string.IsNullOrEmpty(wsInfo.WorkspaceId))
                info["WorkSpace ID"] = wsInfo.WorkspaceId;

            // Status (formatted for display)
            if (!string.IsNullOrEmpty(wsInfo.Status))
            {
                // StatusRaw keeps the unlocalized value alongside the display text, so
                // OnSessionStartCompleted can compare raw states.
                info["Status"] = FormatWorkspaceStatus(wsInfo.Status);
                info["StatusRaw"] = wsInfo.Status;
            }

            // IP Address
            if (!string.IsNullOrEmpty(wsInfo.IpAddress))
                info["WorkSpace IP Address"] = wsInfo.IpAddress;

            // Compute Type (formatted for display)
            if (!string.IsNullOrEmpty(wsInfo.ComputeType))
                info["Compute Type"] = FormatComputeType(wsInfo.ComputeType);

            // Registration Code
            if (!string.IsNullOrEmpty(registrationCode))
                info["Registration Code"] = registrationCode;

            // Region — derived from the registration code
            if (!string.IsNullOrEmpty(registrationCode))
            {
                var region = DeriveRegionFromRegistrationCode(registrationCode);
                if (!string.IsNullOrEmpty(region))
                    info["Region"] = region;
            }

            // Protocol from primary endpoint
            if (endpoints.Length > 0)
            {
                var protocol = FormatProtocol(endpoints[0]);
                info["Protocol"] = protocol;
            }

            // Client Device ID
            if (!string.IsNullOrEmpty(wsInfo.ClientDeviceId))
                info["Client Device ID"] = wsInfo.ClientDeviceId;

            // Session history serialized as JSON
            if (wsInfo.RecentSessions is {Count: > 0})
            {
                var sessionHistoryJson = System.Text.Json.JsonSerializer.Serialize(wsInfo.RecentSessions);
                info["Recent Sessions"] = sessionHistoryJson;
            }

            _logger.Info("[DcvSessionLauncher] BuildSessionInformation: Total fields populated={Count}", info.Count);

            return info;
        }

        /// <summary>
        /// Only the healthy and unhealthy states are localized, and any other status is shown as
        /// its raw string. The method is static, so it reads the LocalizationManager singleton
        /// rather than the injected _localization.
        /// </summary>
        private static string FormatWorkspaceStatus(string status)
        {
            return status switch
            {
                "WORKSPACE_STATE_HEALTHY" => LocalizationManager.Instance.GetString("WORKSPACE_STATUS_HEALTHY"),
                "WORKSPACE_STATE_UNHEALTHY" => LocalizationManager.Instance.GetString("WORKSPACE_STATUS_UNHEALTHY"),
                _ => status
            };
        }

        private static string FormatComputeType(string computeType)
        {
            return WorkspaceDisplayFormatters.FormatComputeType(computeType);
        }

        private static string DeriveRegionFromRegistrationCode(string registrationCode)
        {
            return RegistrationCodeParser.DeriveDisplayRegion(registrationCode);
        }

        /// <summary>
        /// Builds a label from the transport, the IP version and the gateway. For example, QUIC
        /// with IPv6 through AGA gives "DCV over QUIC/UDP/IPv6 (via AGA)", and WEBSOCKET with Auto
        /// through NLB gives "DCV over WebSocket/TCP (via NLB)".
        /// </summary>
        private static string FormatProtocol(DcvWpf.SessionEndpoint endpoint)
        {
            string transportLabel;

            transportLabel = endpoint.Transport switch
            {
                TransportType.WEBSOCKET => "WebSocket/TCP",
                TransportType.QUIC => "QUIC/UDP",
                _ => endpoint.Transport.ToString()
            };

            string ipVersionLabel = endpoint.IpVersion switch
            {
                IpVersion.IPv4 => "/IPv4",
                IpVersion.IPv6 => "/IPv6",
                _ => ""
            };

            string gatewayLabel = endpoint.GatewayType switch
            {
                GatewayType.NLB => " (via NLB)",
                GatewayType.AGA => " (via AGA)",
                _ => ""
            };

            return $"DCV over {transportLabel}{ipVersionLabel}{gatewayLabel}";
        }

        /// <summary>
        /// Creates the DCV ServiceCommands that bridge self-service requests for the session.
        /// </summary>
        private WorkSpacesServiceCommands CreateServiceCommands(
            StreamableResource resource,
            AuthenticateResult authenticateResult,
            string registrationCode,
            SessionConfiguration sessionConfiguration)
        {
            // Self-service is created through the service factory with the real logger.
            var webSelfServiceService = _serviceFactory.CreateWorkspaceSelfService(_logger);
            var effectiveRegistrationCode = registrationCode ?? _settingsService.Settings.DefaultWorkSpaceCode ?? "";
            var requestFactory = BrokerEndpointResolver.CreateSelfServiceRequestFactory(
                resource, authenticateResult, effectiveRegistrationCode, _endpointBuilder, _logger, _resolvedRegionKey);

            // Create the settings presenter before ServiceCommands so it can be
            // passed to WorkSpacesServiceCommands together with the SessionConfiguration.
            var settingsPresenter = new SettingsPresenter(
                _settingsService,
                _localization,
                _deviceIdentity,
                _onDemandOrchestrator,
                _registrationStore,
                sessionConfiguration,
                _metricsSink);

            // Track for cleanup on session failure
            System.Threading.Interlocked.Exchange(ref _activeSettingsPresenter, settingsPresenter)?.CloseAllPopups();

            var serviceCommands = new WorkSpacesServiceCommands(resource, webSelfServiceService, requestFactory, _logger, settingsPresenter, _metricsSink);

            // Adopt any Settings dialog that opened before the session window was assigned.
            settingsPresenter.AdoptTrackedWindowIfAny();

            return serviceCommands;
        }

        /// <summary>
        /// The cleanup order matters: release the presenter, stop the heartbeat, then clear the
        /// handle so a later Stop only logs. The pending self-service and heartbeat details are
        /// taken once, so a later disconnect cannot reuse them.
        /// </summary>
        private void OnDisconnected(DcvWpf.DisconnectionReason reason, bool applicationShutdownRequested)
        {
            _logger.Info("[DcvSessionLauncher] DCV session disconnected - Reason: {Reason}, AppShutdownRequested: {Shutdown}",
                reason, applicationShutdownRequested);

            ReleaseSettingsPresenter();
            StopHeartbeat();
            System.Threading.Interlocked.Exchange(ref _sessionHandle, null);

            var selfServiceInfo = System.Threading.Interlocked.Exchange(ref _pendingSelfServiceStop, null);
            var heartbeatFailureReason = System.Threading.Interlocked.Exchange(ref _pendingHeartbeatFailureReason, null);
            // The reason is passed as its enum name, and both pending values are null unless Stop
            // or a heartbeat failure set them before this disconnect.
            SessionDisconnected?.Invoke(this, new SessionDisconnectedEventArgs(reason.ToString(), selfServiceInfo, applicationShutdownRequested, heartbeatFailureReason));

            // Clear any idle warning notification on disconnect
            SystemNotification.ClearIdleWarning();
        }

        /// <summary>
        /// The SDK passes a closure time to warn of an idle disconnect, and null to withdraw that
        /// warning. The time is logged in round-trip "o" format.
        /// </summary>
        private void OnIdleWarning(DateTime? closureTimeUtc)
        {
            if (closureTimeUtc.HasValue)
            {
                _logger.Info("[DcvSessionLauncher] Idle warning - surfacing toast (closureUtc={ClosureUtc})",
                    closureTimeUtc.Value.ToString("o"));
                SystemNotification.ShowIdleWarning(closureTimeUtc.Value, _logger);
            }
            else
            {
                _logger.Info("[DcvSessionLauncher] Idle warning cancelled - clearing toast");
                SystemNotification.ClearIdleWarning();
            }
        }

        /// <summary>
        /// The previous heartbeat is stopped first, so at most one runs. Failed is subscribed
        /// before StartAsync, so a failure while starting still reaches OnHeartbeatFailed.
        /// StartAsync is called without waiting for it.
        /// </summary>
        private void StartHeartbeat()
        {
            StopHeartbeat();

            var heartbeat = _heartbeatFactory(_sessionContext, _registrationCode, _resolvedRegionKey);
            heartbeat.Failed += OnHeartbeatFailed;
            _heartbeatComponent = heartbeat;
            heartbeat.StartAsync();
            _logger.Info("[DcvSessionLauncher] Heartbeat component started");
        }

        /// <summary>
        /// Determines whether a heartbeat should run for the given session context.
        /// Only SSO, SAML_IAM and IDC sessions run a heartbeat.
        /// </summary>
        /// <param name="sessionContext">Authenticated session context.</param>
        internal static bool ShouldStartHeartbeat(BrokerAuthenticationContext sessionContext)
        {
            // The comparison ignores case, so "sso" matches. A null AuthProvider matches none of
            // the three names and returns false.
            var authProvider = sessionContext.AuthProvider;
            return string.Equals(authProvider, "SSO", StringComparison.OrdinalIgnoreCase)
                || string.Equals(authProvider, "SAML_IAM", StringComparison.OrdinalIgnoreCase)
                || string.Equals(authProvider, "IDC", StringComparison.OrdinalIgnoreCase);
        }

        private void StopHeartbeat()
        {
            // The exchange lets Stop and OnDisconnected both call this while only one of them
            // disposes the heartbeat. The handler is detached before Dispose, so a disposed
            // heartbeat cannot call back.
            var heartbeat = System.Threading.Interlocked.Exchange(ref _heartbeatComponent, null);
            if (heartbeat != null)
            {
                heartbeat.Failed -= OnHeartbeatFailed;
                heartbeat.Dispose();
                _logger.Info("[DcvSessionLauncher] Heartbeat component stopped");
            }
        }

        /// <summary>
        /// The reason is stored before Stop so OnDisconnected can put it in the event args. Stop
        /// then disposes this heartbeat from inside its own Failed handler.
        /// </summary>
        private void OnHeartbeatFailed(string reason)
        {
            _logger.Warning("[DcvSessionLauncher] Heartbeat failed: {Reason} - disconnecting session", reason);
            System.Threading.Interlocked.Exchange(ref _pendingHeartbeatFailureReason, reason);
            Stop();
        }

        /// <summary>
        /// An allocate AuthBlob is used whenever it is non-null, even when empty, and is
        /// Base64-encoded from UTF-8. The authenticate AuthBlob is returned as-is. For WARP_DRIVE,
        /// "{}" is encoded, which gives "e30=". A non-empty Value yields an encoded TOKEN login
        /// JSON. Otherwise the method returns null.
        /// </summary>
        private string ResolveAuthToken(DcvAllocatedResourceResponse dcvResponse, AuthenticateResult authenticateResult)
        {
            if (dcvResponse.AuthBlob != null)
            {
                _logger.Info("[DcvSessionLauncher] Using AllocateResource AuthBlob (LoginType={LoginType})", dcvResponse.LoginType);
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(dcvResponse.AuthBlob));
            }

            var authBlob = authenticateResult.SuccessDetails?.AuthBlob;
            if (!string.IsNullOrEmpty(authBlob))
            {
                _logger.Info("[DcvSessionLauncher] Using Authenticate response AuthBlob");
                return authBlob;
            }

            if (string.Equals(authenticateResult.SuccessDetails?.SessionContext?.AuthProvider, "WARP_DRIVE", StringComparison.OrdinalIgnoreCase))
            {
                _logger.Info("[DcvSessionLauncher] Using WarpDrive auth blob fallback");
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{}"));
            }

            // IDC/SSO providers: the response carries a token in SuccessDetails.Value,
            // so an auth blob with loginType=TOKEN is sent.
            if (!string.IsNullOrEmpty(authenticateResult.SuccessDetails?.Value))
            {
                _logger.Info("[DcvSessionLauncher] Using IDC/SSO token auth blob fallback");
                var tokenJson = "{\"loginType\":\"TOKEN\"}";
                return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(tokenJson));
            }

            return null;
        }

        /// <summary>
        /// Keeps only entries whose transport equals "TCP", ignoring case. Null or empty transports
        /// are dropped, and a null list gives an empty list.
        /// </summary>
        private static List<ExtendedDCVEndpoint> FilterToTcpEndpoints(List<ExtendedDCVEndpoint> endpoints)
        {
            if (endpoints == null) return new List<ExtendedDCVEndpoint>();
            return endpoints
                .Where(e => !string.IsNullOrEmpty(e.transport)
                         && e.transport.Equals(EndpointTransportTcp, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        /// <summary>
        /// Broker order is preserved and rejected entries are removed, so endpoints[0] is the first
        /// broker entry that converted.
        /// </summary>
        internal DcvWpf.SessionEndpoint[] ConvertEndpoints(List<ExtendedDCVEndpoint> presessionEndpoints)
        {
            if (presessionEndpoints == null || presessionEndpoints.Count == 0)
            {
                return Array.Empty<DcvWpf.SessionEndpoint>();
            }

            return presessionEndpoints
                .Select(TryConvertEndpoint)
                .Where(e => e is not null)
                .ToArray();
        }

        /// <summary>
        /// Converts a broker-supplied endpoint to the DCV SDK's representation. Returns null
        /// for any endpoint with an unrecognised transport type or invalid port, logging a
        /// warning, so a single bad entry does not abort session start.
        /// </summary>
        private DcvWpf.SessionEndpoint TryConvertEndpoint(ExtendedDCVEndpoint e)
        {
            if (!TryMapTransport(e.transport, out var transport))
            {
                _logger.Warning(
                    "[DcvSessionLauncher] Skipping endpoint with unsupported transport '{Transport}' (host={Host})",
                    e.transport ?? "<null>", e.hostname ?? "<null>");
                return null;
            }

            if (!TryMapPorts(e, transport, out var port, out var tcpPort))
            {
                _logger.Warning(
                    "[DcvSessionLauncher] Skipping endpoint with invalid ports port='{Port}' tcpPort='{TcpPort}' (host={Host})",
                    e.port, e.tcpPort ?? "<null>", e.hostname ?? "<null>");
                return null;
            }

            // Any gateway type other than AGA maps to NLB, and an unknown IP version maps to Auto.
            // The routing path loses leading and trailing slashes, so "/a/b/" becomes "a/b", and a
            // missing path becomes "".
            return new DcvWpf.SessionEndpoint
            {
                Hostname = e.hostname,
                Port = port,
                TcpHostname = e.tcpHostname,
                TcpPort = tcpPort,
                Transport = transport,
                GatewayAuthenticationToken = e.gatewayAuthToken,
                GatewayType = e.gatewayType == DCVEndpointGatewayType.AGA
                    ? DcvWpf.GatewayType.AGA
                    : DcvWpf.GatewayType.NLB,
                IpVersion = e.ipVersion switch
                {
                    DCVEndpointIpVersionType.IPv4 => DcvWpf.IpVersion.IPv4,
                    DCVEndpointIpVersionType.IPv6 => DcvWpf.IpVersion.IPv6,
                    _ => DcvWpf.IpVersion.Auto
                },
                RoutingPath = e.additionalEndpointAttributes?.routingPath?.Trim('/') ?? ""
            };
        }

        /// <summary>
        /// Strict transport mapping. Returns false for unknown values rather than falling
        /// silently back to WebSocket. The caller must skip the endpoint.
        /// </summary>
        private static bool TryMapTransport(string brokerTransport, out TransportType transport)
        {
            // Only "QUIC" and "TCP", ignoring case, succeed. On failure, WEBSOCKET is assigned
            // only because an out parameter must be set.
            if (string.Equals(brokerTransport, EndpointTransportQuic, StringComparison.OrdinalIgnoreCase))
            {
                transport = TransportType.QUIC;
                return true;
            }
            if (string.Equals(brokerTransport, EndpointTransportTcp, StringComparison.OrdinalIgnoreCase))
            {
                transport = TransportType.WEBSOCKET;
                return true;
            }

            transport = TransportType.WEBSOCKET;
            return false;
        }

        /// <summary>
        /// Strict port parsing. The port is required and must be non-zero. For QUIC the
        /// tcpPort must parse and be in 1..65535; for other transports an invalid or
        /// missing tcpPort falls back to port. Returns false when the endpoint must be skipped.
        /// </summary>
        private static bool TryMapPorts(
            ExtendedDCVEndpoint e,
            TransportType transport,
            out uint port,
            out uint tcpPort)
        {
            // Both outputs are zeroed so the false paths return defined values.
            port = 0;
            tcpPort = 0;

            // A missing port or a port of 0 rejects the endpoint, whatever its transport.
            if (e.port is not { } brokerPort || brokerPort == 0)
            {
                return false;
            }
            port = brokerPort;

            // QUIC needs a valid tcpPort, so a QUIC endpoint with tcpPort "abc" or "70000" is
            // skipped. For other transports, the same values fall back to port, so port 443 with
            // tcpPort null gives tcpPort 443.
            if (transport == TransportType.QUIC)
            {
                if (!uint.TryParse(e.tcpPort, out tcpPort) || tcpPort == 0 || tcpPort > 65535)
                {
                    return false;
                }
            }
            else
            {
                tcpPort = uint.TryParse(e.tcpPort, out var parsed) && parsed > 0 && parsed <= 65535
                    ? parsed
                    : port;
            }

            return true;
        }

        /// <summary>
        /// Adds the SDK prefix and the domain, so domain "net" with "hello" gives "[DCV-SDK] net -
        /// hello". With an exception, its message and stack trace are appended.
        /// </summary>
        private static string FormatDcvLogMessage(string domain, Exception exception, string message)
        {
            if (!string.IsNullOrEmpty(domain))
            {
                message = "[DCV-SDK] " + domain + " - " + message;
            }
            else
            {
                message = "[DCV-SDK] " + message;
            }

            if (exception != null)
            {
                message = $"{message} {exception.Message}: {exception.StackTrace}";
            }

            return message;
        }

        /// <summary>
        /// SDK Critical maps to Error, and any level not listed is logged at Debug.
        /// </summary>
        private void LogAtDcvLevel(DcvWpf.LogLevel level, string message)
        {
            switch (level)
            {
                case DcvWpf.LogLevel.Critical:
                    _dcvLogger.Error(message);
                    break;
                case DcvWpf.LogLevel.Warning:
                    _dcvLogger.Warning(message);
                    break;
                case DcvWpf.LogLevel.Info:
                    _dcvLogger.Info(message);
                    break;
                case DcvWpf.LogLevel.Debug:
                    _dcvLogger.Debug(message);
                    break;
                case DcvWpf.LogLevel.Verbose:
                    _dcvLogger.Verbose(message);
                    break;
                default:
                    _dcvLogger.Debug(message);
                    break;
            }
        }

        /// <summary>
        /// The SDK calls SaveSetting with a field name after changing that field on the
        /// SessionConfiguration it shares with this manager. The value is copied into the settings
        /// model, and a save to disk is started unless one is already running.
        /// </summary>
        private class SettingsPersistenceManager : DcvWpf.IConfigurationPersistenceManager
        {
            private readonly DcvWpf.SessionConfiguration _configuration;
            private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ISettingsService _settingsService;
            private readonly Amazon.CalmeNix.ILogger _logger;
            /// <summary>
            /// Only the caller that changes this from 0 to 1 starts FlushAsync. Calls made while it
            /// is 1 only copy their value into the settings model.
            /// </summary>
            private int _savePending; // 0 = idle, 1 = flush in progress

            public SettingsPersistenceManager(
                DcvWpf.SessionConfiguration configuration,
                RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ISettingsService settingsService,
                Amazon.CalmeNix.ILogger logger)
            {
                _configuration = configuration;
                _settingsService = settingsService;
                _logger = logger;
            }

            // Copy the changed setting synchronously, then flush to disk asynchronously
            public void SaveSetting(string name)
            {
                _logger.Debug("[SettingsPersistenceManager] SaveSetting called: name={Name}, savePending={Pending}", name, _savePending);
                switch (name)
                {
                    case "AttachAudioInDevice":
                        _settingsService.Settings.AttachAudioInDevice = _configuration.AttachAudioInDevice;
                        break;
                    case "AttachAudioOutDevice":
                        _settingsService.Settings.AttachAudioOutDevice = _configuration.AttachAudioOutDevice;
                        break;
                    case "PreferredWebcamDeviceName":
                        _settingsService.Settings.PreferredWebcamDeviceName = _configuration.PreferredWebcamDeviceName;
                        break;
                    case "AttachPreferredWebcamDevice":
                        _settingsService.Settings.AttachPreferredWebcamDevice = _configuration.AttachPreferredWebcamDevice;
                        break;
                    case "Fullscreen":
                        _settingsService.Settings.Fullscreen = _configuration.Fullscreen;
                        break;
                    case "WindowMaximized":
                        _settingsService.Settings.WindowMaximized = _configuration.WindowMaximized;
                        break;
                    case "WindowRestoreBounds":
                        _settingsService.Settings.WindowRestoreBounds = _configuration.WindowRestoreBounds;
                        break;

                    // Fullscreen multi-monitor — reverse map SDK string values back to enum
                    case "FullscreenModePreference":
                        // This reverses the mapping that Launch uses. Any other string becomes
                        // FullscreenCurrentDisplay.
                        _settingsService.Settings.FullscreenMode = _configuration.FullscreenModePreference switch
                        {
                            "fullscreen-current" => FullscreenMode.FullscreenCurrentDisplay,
                            "fullscreen-all" => FullscreenMode.FullscreenAllDisplays,
                            "fullscreen-selected" => FullscreenMode.FullscreenSelectedDisplays,
                            _ => FullscreenMode.FullscreenCurrentDisplay
                        };
                        break;
                    case "SelectedMonitorDeviceIds":
                        // This reverses the ';' join done in Launch. An empty or null string gives
                        // an empty list, and "A;;B" gives ["A","B"].
                        _settingsService.Settings.SelectedMonitorDeviceIds =
                            string.IsNullOrEmpty(_configuration.SelectedMonitorDeviceIds)
                                ? new List<string>()
                                : _configuration.SelectedMonitorDeviceIds.Split(';').Where(s => !string.IsNullOrEmpty(s)).ToList();
                        break;

                    // Display scaling — map SDK ScalingMode back to EnableHighDpi toggle
                    case "ScalingMode":
                        // "noscaling", ignoring case, turns high DPI on. Any other value,
                        // including null, turns it off.
                        _settingsService.Settings.EnableHighDpi =
                            string.Equals(_configuration.ScalingMode, "noscaling", StringComparison.OrdinalIgnoreCase);
                        break;

                    // Disconnect/exit confirmation
                    case "ShowDisconnectConfirmation":
                        _settingsService.Settings.ShowDisconnectConfirmation = _configuration.ShowDisconnectConfirmation;
                        break;
                    case "ShowExitConfirmation":
                        _settingsService.Settings.ShowExitConfirmation = _configuration.ShowExitConfirmation;
                        break;

                    // Toolbar pinning
                    case "EnableFullscreenGrip":
                        _settingsService.Settings.ToolbarPinned = _configuration.EnableFullscreenGrip;
                        break;

                    // Window placement persistence
                    case "SavedWindowLeft":
                        _settingsService.Settings.SavedWindowLeft = _configuration.SavedWindowLeft;
                        break;
                    case "SavedWindowTop":
                        _settingsService.Settings.SavedWindowTop = _configuration.SavedWindowTop;
                        break;
                    case "SavedWindowWidth":
                        _settingsService.Settings.SavedWindowWidth = _configuration.SavedWindowWidth;
                        break;
                    case "SavedWindowHeight":
                        _settingsService.Settings.SavedWindowHeight = _configuration.SavedWindowHeight;
                        break;
                    case "SavedWindowState":
                        _settingsService.Settings.SavedWindowState = _configuration.SavedWindowState;
                        break;

                    // Virtual screen (canvas) dimensions
                    case "SavedVirtualWidth":
                        _settingsService.Settings.SavedVirtualWidth = _configuration.SavedVirtualWidth;
                        break;
                    case "SavedVirtualHeight":
                        _settingsService.Settings.SavedVirtualHeight = _configuration.SavedVirtualHeight;
                        break;

                    // Unknown names return here, so they change nothing and start no save.
                    default:
                        return;
                }

                // Debounced async flush
                if (System.Threading.Interlocked.Exchange(ref _savePending, 1) == 0)
                {
                    _ = FlushAsync();
                }
            }

            private async System.Threading.Tasks.Task FlushAsync()
            {
                // Task.Yield makes SaveSetting return before the write starts, so the SDK's call
                // does not wait on the save.
                await System.Threading.Tasks.Task.Yield();

                // Write through ISettingsService.SaveAsync.
                _logger.Debug("[SettingsPersistenceManager] FlushAsync - writing settings to disk");
                await _settingsService.SaveAsync();

                // The flag is reset only after SaveAsync completes. The next SaveSetting after
                // this point starts a new flush.
                System.Threading.Interlocked.Exchange(ref _savePending, 0);
                _logger.Debug("[SettingsPersistenceManager] FlushAsync - save completed");
            }
        }
    }
}
