/*
 * Drives the main window through sign-in, streaming and recovery. It runs the pre-session workflow
 * and launches a stream when the workflow ends in "Completed". It answers the session launcher's
 * connected, disconnected and connection-failed events by hiding the window, showing the
 * disconnect page, reconnecting, or routing to an error or registration view. Results from the
 * finished workflow are copied into _last* fields, which the later fast reconnect, self-service
 * polling, fallback-auth restart and manage refresh read instead of a workflow. Message and event
 * handlers marshal view work onto the window dispatcher, and menu commands open preferences,
 * about, feedback, workspace info, manage actions, support and the classic launcher.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.InSession;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.InSession;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;
using DcvWpf;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        private readonly INavigationWindow _navigationWindow;
        private readonly IWorkSpacesMainRouter _router;
        private readonly IMessenger _messenger;
        private readonly IServiceFactory _serviceFactory;
        private readonly IEndpointBuilder _endpointBuilder;
        private readonly ISettingsService _settingsService;
        private readonly IApertureClient _apertureClient;
        private readonly IFeedbackService _feedbackService;
        private readonly IFeedbackContextProvider _feedbackContextProvider;
        private readonly IDeviceCertificateSigner _certificateSigner;
        private readonly ILocalizationManager _localization;
        private readonly ILogger _logger;
        private readonly DcvSessionLauncher _dcvSessionLauncher;
        private readonly IRegistrationStore _registrationStore;
        private readonly LogUploaderOrchestrator _orchestrator;
        private readonly SessionHistoryStore _sessionHistoryStore;
        private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces.IRememberedUsernameService _rememberedUsernameService;
        private readonly IDomainResolver _domainResolver;
        private readonly IDeviceIdentity _deviceIdentity;
        private readonly IUrlLauncherService _urlLauncher;
        private readonly OnDemandUploadOrchestrator _onDemandOrchestrator;
        private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience.IClientExperienceCoordinator _experienceCoordinator;
        /// <summary>
        /// True once the policy-mandated switch dialog has been raised for the current mismatch, so
        /// further ClientExperienceResolved messages carrying the same mismatch do not reopen it.
        /// OnWorkspaceSwitched clears it, and so does any resolved result that shows the experience
        /// link or names "UI_2026".
        /// </summary>
        private bool _experiencePolicyPromptShown;
        /// <summary>
        /// Latest pre-session workflow run. A new run disposes the previous one before replacing
        /// it. Once a run finishes it is kept, and its Context remains the source for
        /// disconnect-page branding, support links and the auth data used by self-service polling
        /// until the next run starts.
        /// </summary>
        private IWorkflowExecution? _currentExecution;
        /// <summary>
        /// Captured at launch only when the authenticate result carries a fallback method with a
        /// non-empty Url, and reset to null otherwise. OnDcvSessionConnectionFailed uses it to
        /// restart sign-in after an UnsupportedCredential failure.
        /// </summary>
        private WarpDriveAuthenticationMethod? _fallbackAuthMethod;
        /// <summary>
        /// Snapshots of the last successful launch, copied out of the workflow context in
        /// LaunchDcvSessionAsync. StartPreSessionWorkflowWithFallbackAuthAsync seeds a new run from
        /// the auth info and session context, and the reconnect and manage paths read the
        /// authenticate result and region key.
        /// </summary>
        private GetAuthInfoResult? _lastGetAuthInfoResult;
        private BrokerAuthenticationContext? _lastSessionContext;
        private AuthenticateResult? _lastAuthenticateResult;
        /// <summary>
        /// Registration code that the recovery paths sign back into. Besides launch, a workspace
        /// switch and a workflow ending in "Error" set it. When it is blank, restart and reconnect
        /// fall back to the saved default or to the registration page.
        /// </summary>
        private string? _lastRegistrationCode;
        private string? _lastResolvedRegionKey;
        /// <summary>
        /// Copied from the workflow's "IsSsoSession" flag at launch. A user-initiated disconnect
        /// with this set always goes back to sign-in, and the disconnect page receives it as
        /// IsFederatedAuth.
        /// </summary>
        private bool _lastSessionIsFederated;
        /// <summary>
        /// Branding support link and email. StartPreSessionWorkflowAsync clears both, and
        /// RefreshCachedBrandingSupport refills them from the current workflow context. They are
        /// passed to every launch and decide what Contact Support opens.
        /// </summary>
        private string? _cachedSupportLink;
        private string? _cachedSupportEmail;
        /// <summary>
        /// Session id from the last allocate response of the allocated-resource type.
        /// OnDcvSessionConnected appends it to the session history only when it is non-empty.
        /// </summary>
        private string? _lastLaunchedSessionId;
        /// <summary>
        /// Workspace resource behind the current or last session. It is set at launch, then
        /// replaced by the first resource that a reconnect or manage refresh receives from the
        /// broker. The disconnect page, manage menu and workspace info panel read it.
        /// </summary>
        private StreamableResource? _currentResource;
        /// <summary>
        /// Null until the first launch. It is rebuilt on every launch and on every reconnect that
        /// gets past allocation. While it is null, ExecuteManageAction opens nothing.
        /// </summary>
        private SelfServiceOrchestrator? _selfServiceOrchestrator;
        private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.MetricsSessionState _metricsSessionState;
        private readonly RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.WorkSpacesMetricsTransport _metricsTransport;
        private readonly IMetricsSink _metricsSink;
        /// <summary>
        /// Login timer for the current connect attempt, taken from the workflow context at launch
        /// or started anew by a reconnect. A successful connect stops it. A connection failure or a
        /// cancelled reconnect drops it without stopping it.
        /// </summary>
        private LoginTimeTracker? _loginTimeTracker;
        private readonly ILauncherPreferenceService _launcherPreferenceService;
        private readonly ISwitchBackFeedbackContextStore _switchBackFeedbackContextStore;
        internal StreamableResource? CurrentResource => _currentResource;
        internal SelfServiceOrchestrator? SelfServiceOrchestrator => _selfServiceOrchestrator;
        /// <summary>
        /// Remembered from the workflow's "SmartCardAuth" value so that the reconnect's fresh login
        /// timer is tagged the same way as the original sign-in.
        /// </summary>
        private bool _lastAuthUsedSmartCard;
        /// <summary>
        /// Cancellation source of the reconnect in flight. It is swapped with Interlocked so a
        /// newer reconnect cancels and disposes the older one. It is cleared and disposed on
        /// connect, on connection failure, on a failed reconnect and on user cancel.
        /// </summary>
        private CancellationTokenSource? _reconnectCancelCts;
        /// <summary>
        /// Set by the first disconnect callback of a session so later duplicates are ignored. It is
        /// cleared when a session connects and just before a reconnect launch.
        /// RunStreamingHandoffAsync also reads it, so a disconnect during the handoff delay keeps
        /// the window visible.
        /// </summary>
        private bool _disconnectHandled;
        /// <summary>
        /// Single-instance window references, each cleared by its window's Closed handler. The open
        /// commands consult a shared tracker as well as these fields before creating another
        /// window.
        /// </summary>
        private FeedbackPopupWindow? _feedbackPopup;
        private Window? _aboutWindow;
        private Window? _myWorkspaceWindow;
        private SettingsWindow? _preferencesWindow;
        /// <summary>
        /// Close times of the menu and the preview flyout, used for the 200 ms re-open throttle.
        /// Starting at DateTime.MinValue lets the first click always pass, because the gap from
        /// MinValue to now is far over 200 ms.
        /// </summary>
        private DateTime _lastMenuClosedTime = DateTime.MinValue;
        private DateTime _lastPreviewFlyoutClosedTime = DateTime.MinValue;

        /// <summary>
        /// Health-check view models created in the constructor. The flyout is given this indicator
        /// instance, so the two are built as a pair for this window.
        /// </summary>
        public HealthCheckIndicatorViewModel HealthCheckIndicator { get; }
        public HealthCheckFlyoutViewModel HealthCheckFlyout { get; }

        [ObservableProperty]
        private bool _isMenuOpen;

        [ObservableProperty]
        private bool _isPreviewFlyoutOpen;

        [ObservableProperty]
        private bool _isHelpFlyoutOpen;

        [ObservableProperty]
        private bool _isPreferencesOpen;

        /// <summary>
        /// Reset to false at the start of every workflow run. ShowDisconnectedPage sets it from the
        /// admin Remember Me setting, and manage actions are offered on the disconnect page only
        /// while it is true.
        /// </summary>
        [ObservableProperty]
        private bool _isInReconnectState;

        /// <summary>
        /// Mirrors the resolved client experience's ShowExperienceLink. A false value is what
        /// OnClientExperienceResolved treats as a policy mismatch.
        /// </summary>
        [ObservableProperty]
        private bool _showExperienceLink;

        public event EventHandler? CloseRequested;
        public event EventHandler? MinimizeRequested;

        public MainWindowViewModel(
            INavigationWindow navigationWindow,
            IWorkSpacesMainRouter router,
            IMessenger messenger,
            IServiceFactory serviceFactory,
            IEndpointBuilder endpointBuilder,
            ISettingsService settingsService,
            IApertureClient apertureClient,
            IFeedbackService feedbackService,
            IFeedbackContextProvider feedbackContextProvider,
            IDeviceCertificateSigner certificateSigner,
            ILocalizationManager localization,
            ILogger logger,
            IRegistrationStore registrationStore,
            LogUploaderOrchestrator orchestrator,
            DcvSessionLauncher dcvSessionLauncher,
            IDeviceIdentity deviceIdentity,
            IAppDataPaths appDataPaths,
            SessionHistoryStore sessionHistoryStore,
            IMetricsSink metricsSink,
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.MetricsSessionState metricsSessionState,
            RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.WorkSpacesMetricsTransport metricsTransport,
            ILauncherPreferenceService launcherPreferenceService,
            ISwitchBackFeedbackContextStore switchBackFeedbackContextStore,
            RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces.IRememberedUsernameService rememberedUsernameService,
            IUrlLauncherService urlLauncher,
            OnDemandUploadOrchestrator onDemandOrchestrator,
            IDomainResolver domainResolver,
            RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience.IClientExperienceCoordinator experienceCoordinator)
        {
            ThrowIf.Argument.IsNull(navigationWindow, nameof(navigationWindow));
            ThrowIf.Argument.IsNull(router, nameof(router));
            ThrowIf.Argument.IsNull(messenger, nameof(messenger));
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(apertureClient, nameof(apertureClient));
            ThrowIf.Argument.IsNull(feedbackService, nameof(feedbackService));
            ThrowIf.Argument.IsNull(feedbackContextProvider, nameof(feedbackContextProvider));
            ThrowIf.Argument.IsNull(certificateSigner, nameof(certificateSigner));
            ThrowIf.Argument.IsNull(localization, nameof(localization));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));
            ThrowIf.Argument.IsNull(orchestrator, nameof(orchestrator));
            ThrowIf.Argument.IsNull(dcvSessionLauncher, nameof(dcvSessionLauncher));
            ThrowIf.Argument.IsNull(metricsSink, nameof(metricsSink));
            ThrowIf.Argument.IsNull(metricsSessionState, nameof(metricsSessionState));
            ThrowIf.Argument.IsNull(metricsTransport, nameof(metricsTransport));
            ThrowIf.Argument.IsNull(launcherPreferenceService, nameof(launcherPreferenceService));
            ThrowIf.Argument.IsNull(switchBackFeedbackContextStore, nameof(switchBackFeedbackContextStore));
            ThrowIf.Argument.IsNull(rememberedUsernameService, nameof(rememberedUsernameService));
            ThrowIf.Argument.IsNull(deviceIdentity, nameof(deviceIdentity));
            ThrowIf.Argument.IsNull(urlLauncher, nameof(urlLauncher));
            ThrowIf.Argument.IsNull(domainResolver, nameof(domainResolver));
            ThrowIf.Argument.IsNull(experienceCoordinator, nameof(experienceCoordinator));

            // The health-check view models are built from the constructor parameters, before the
            // fields below are assigned.
            HealthCheckIndicator = new HealthCheckIndicatorViewModel(messenger, localization);
            HealthCheckFlyout = new HealthCheckFlyoutViewModel(messenger, localization, HealthCheckIndicator, metricsSink);

            _navigationWindow = navigationWindow;
            _router = router;
            _messenger = messenger;
            _serviceFactory = serviceFactory;
            _endpointBuilder = endpointBuilder;
            _settingsService = settingsService;
            _apertureClient = apertureClient;
            _feedbackService = feedbackService;
            _feedbackContextProvider = feedbackContextProvider;
            _certificateSigner = certificateSigner;
            _localization = localization;
            _logger = logger;
            _sessionHistoryStore = sessionHistoryStore;
            _dcvSessionLauncher = dcvSessionLauncher;
            // These three launcher events drive every post-launch transition. Connected hides the
            // window and records history. Disconnected shows the disconnect page or reconnects.
            // Connection-failed retries with fallback auth or routes to an error or registration
            // view.
            _dcvSessionLauncher.SessionDisconnected += OnDcvSessionDisconnected;
            _dcvSessionLauncher.SessionConnectionFailed += OnDcvSessionConnectionFailed;
            _dcvSessionLauncher.SessionConnected += OnDcvSessionConnected;
            _registrationStore = registrationStore;
            _orchestrator = orchestrator;
            _metricsSink = metricsSink;
            _metricsSessionState = metricsSessionState;
            _metricsTransport = metricsTransport;
            _launcherPreferenceService = launcherPreferenceService;
            _switchBackFeedbackContextStore = switchBackFeedbackContextStore;
            _rememberedUsernameService = rememberedUsernameService;
            _deviceIdentity = deviceIdentity;
            _urlLauncher = urlLauncher;
            _onDemandOrchestrator = onDemandOrchestrator;
            _domainResolver = domainResolver;
            _experienceCoordinator = experienceCoordinator;

            // Each registration forwards to a private handler. The handlers that route or change
            // views marshal that work onto the window dispatcher themselves, so the thread a
            // message is sent on does not matter to them.
            _messenger.Register<BringWindowToFrontMessage>(this, (_, msg) =>
            {
                OnBringWindowToFront(msg);
            });

            _messenger.Register<ClientExperienceResolvedMessage>(this, (_, msg) =>
            {
                OnClientExperienceResolved(msg);
            });

            _messenger.Register<WorkspaceSwitchedMessage>(this, (_, msg) =>
            {
                OnWorkspaceSwitched(msg);
            });

            _messenger.Register<SelfServiceDisconnectMessage>(this, (_, msg) =>
            {
                OnSelfServiceDisconnect(msg);
            });

            _messenger.Register<RequestRestartSignInMessage>(this, (_, _) =>
            {
                OnRequestRestartSignIn();
            });

            _messenger.Register<RequestReturnToClassicMessage>(this, (_, _) =>
            {
                OnRequestReturnToClassic();
            });

            _messenger.Register<RequestOpenConnectionSettingsMessage>(this, (_, _) =>
            {
                OnRequestOpenConnectionSettings();
            });

            _messenger.Register<RequestReconnectMessage>(this, (_, _) =>
            {
                OnRequestReconnect();
            });

            _messenger.Register<RequestChangeRegistrationCodeMessage>(this, (_, _) =>
            {
                OnRequestChangeRegistrationCode();
            });

            // Not awaited, so the constructor returns before the settings save finishes. The toast
            // properties are set synchronously before the first await, and a failed save is caught
            // and logged inside the method.
            _ = InitializeUpdateToastAsync();
        }

        /// <summary>
        /// Shows the update toast when VersionComparer rates the running assembly version as new
        /// against LastProductVersion, then stores the running version so the toast is not shown
        /// again for it. An assembly without a version counts as "0.0.0". The save runs only when
        /// the stored value differs, compared case-insensitively, so an unchanged version causes no
        /// write.
        /// </summary>
        private async Task InitializeUpdateToastAsync()
        {
            var currentVersion = typeof(MainWindowViewModel).Assembly.GetName().Version?.ToString() ?? "0.0.0";
            var lastVersionSeen = _settingsService.Settings.LastProductVersion;
            if (VersionComparer.ShouldShowUpdateToast(currentVersion, lastVersionSeen))
            {
                UpdateToastTitle = string.Format(_localization.GetString("UPDATE_TOAST_TITLE"), currentVersion);
                IsUpdateToastVisible = true;
            }

            if (!string.Equals(_settingsService.Settings.LastProductVersion, currentVersion, StringComparison.OrdinalIgnoreCase))
            {
                _settingsService.Settings.LastProductVersion = currentVersion;
                try
                {
                    await _settingsService.SaveAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Warning("[MainWindowViewModel] Failed to save LastProductVersion: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs synchronously on the dispatcher. Restoring WindowState brings a minimized window
        /// back. Setting Topmost on and then straight off raises the window above others without
        /// leaving it pinned, and that toggle is skipped when the window is already topmost.
        /// Failures are counted under "SSOAuthBringToFront" and logged rather than thrown.
        /// </summary>
        private void OnBringWindowToFront(BringWindowToFrontMessage msg)
        {
            _navigationWindow.Dispatcher.Invoke(() =>
            {
                if (_navigationWindow is Window window)
                {
                    try
                    {
                        window.WindowState = WindowState.Normal;
                        window.Activate();
                        if (!window.Topmost)
                        {
                            window.Topmost = true;
                            window.Topmost = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        _metricsSink.Record("SSOAuthBringToFront", "Error", 1);
                        _logger.Error("[MainWindowViewModel] Failed to bring window to front after SSO: {Error}", new object[] { ex.Message });
                    }
                }
            });
        }

        /// <summary>
        /// A switch always clears the policy prompt flag, so the new workspace's policy can prompt
        /// again, and clears the metrics session state. An empty or null target restarts from the
        /// saved default registration. Any other target becomes _lastRegistrationCode, and the
        /// workflow is seeded with it.
        /// </summary>
        private void OnWorkspaceSwitched(WorkspaceSwitchedMessage msg)
        {
            _experiencePolicyPromptShown = false;
            var target = msg.Value;
            if (string.IsNullOrEmpty(target))
            {
                _logger.Info("[MainWindowViewModel] Workspace switch with null target — restarting pre-session workflow");
                _metricsSessionState.Clear();
                _navigationWindow.Dispatcher.InvokeAsync(() =>
                {
                    _ = StartPreSessionWorkflowAsync();
                });
                return;
            }

            _logger.Info("[MainWindowViewModel] Workspace switched to {RegCode} — restarting pre-session workflow", new object[] { target });
            _metricsSink.Record("Application", "SavedRegistration", 1);
            _lastRegistrationCode = target;
            _metricsSessionState.Clear();

            // The switching skeleton is shown before the workflow starts, with an empty OrgName
            // when the code is not in the store. A stored CustomDescription, when present, is
            // passed on as RegistrationName.
            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                var entity = FindEntityByCode(target);
                var switchingParams = new Dictionary<string, object>
                {
                    ["OrgName"]          = entity?.OrgName ?? string.Empty,
                    ["RegistrationCode"] = target,
                };
                _router.ShowWorkspaceSwitching(switchingParams, CancellationToken.None);

                var context = new WorkflowContext();
                context.Set("RegistrationCode", target);
                if (entity?.CustomDescription != null)
                {
                    context.Set("RegistrationName", entity.CustomDescription);
                }
                _ = StartPreSessionWorkflowAsync(context);
            });
        }

        /// <summary>
        /// Only asks the launcher, on the dispatcher, to stop the running session with the
        /// self-service details. This handler routes no view itself.
        /// </summary>
        private void OnSelfServiceDisconnect(SelfServiceDisconnectMessage msg)
        {
            var info = msg.Value;
            _logger.Info("[MainWindowViewModel] Self-service disconnect signal received — Action: {Action}, stopping DCV session", new object[] { info.ActionType });

            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                _dcvSessionLauncher.Stop(info);
            });
        }

        /// <summary>
        /// Handles both user-clicked "Restart SignIn" from a post-auth error view and
        /// restart after cached token expiry. Prefers the reg-code path so the
        /// user is signed back into the workspace they had open; falls back to the reg
        /// picker only when no code has been remembered yet.
        /// </summary>
        private void OnRequestRestartSignIn()
        {
            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                // A whitespace-only code counts as no code here, so it also takes the
                // registration-page path with ForceFreshSignIn.
                if (!string.IsNullOrWhiteSpace(_lastRegistrationCode))
                {
                    _logger.Info("[MainWindowViewModel] RequestRestartSignIn — restarting against last reg code");
                    var context = new WorkflowContext();
                    context.Set("RegistrationCode", _lastRegistrationCode);
                    var entity = FindEntityByCode(_lastRegistrationCode);
                    if (entity?.CustomDescription != null)
                    {
                        context.Set("RegistrationName", entity.CustomDescription);
                    }
                    _ = StartPreSessionWorkflowAsync(context);
                    return;
                }

                _logger.Info("[MainWindowViewModel] RequestRestartSignIn — no remembered reg code, falling back to registration page");
                _ = StartPreSessionWorkflowAsync(skipSavedRegistrationCheck: true);
            });
        }

        /// <summary>Relaunch classic launcher from a pre-session error page without confirmation.</summary>
        private void OnRequestReturnToClassic()
        {
            _logger.Info("[MainWindowViewModel] RequestReturnToClassic — launching classic without confirmation");
            _ = _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                // Unlike PerformReturnToClassic, this path shows no dialog and does not switch the
                // launcher preference to classic before launching. The app shuts down only if the
                // launcher was found and started. When the launcher is absent or Process.Start
                // throws, the preference is set to the new UI and the app stays open.
                try
                {
                    if (TryLaunchClassicApp())
                    {
                        System.Windows.Application.Current.Shutdown();
                        return;
                    }

                    _logger.Error("Launcher (workspaces.exe) not found. Cannot switch to classic from error page.");
                    _launcherPreferenceService.SetUseNewUI(true);
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to switch to classic UI from error page: {Message}", new object[] { ex.Message });
                    _launcherPreferenceService.SetUseNewUI(true);
                }
            });
        }

        /// <summary>
        /// The parameterless call resolves to this overload. By default it shows the switching
        /// skeleton for the saved default registration and starts unseeded. With
        /// skipSavedRegistrationCheck it skips the skeleton and seeds ForceFreshSignIn=true. The
        /// null literal below resolves to the IWorkflowContext overload, because bool cannot take
        /// null.
        /// </summary>
        public Task StartPreSessionWorkflowAsync(bool skipSavedRegistrationCheck = false)
        {
            if (!skipSavedRegistrationCheck)
            {
                MountSwitchingSkeletonForSavedDefault();
                return StartPreSessionWorkflowAsync(null);
            }

            var context = new WorkflowContext();
            context.Set("ForceFreshSignIn", true);

            return StartPreSessionWorkflowAsync(context);
        }

        /// <summary>
        /// Entry point for a URI launch. Every URI launch records UriTrigger and UriTriggerRegCode,
        /// plus one metric each for a supplied username and a supplied MFA code. For example, a URI
        /// with a code and a username but no MFA records UriTrigger, UriTriggerRegCode and
        /// UriTriggerUsername. Blank username or MFA values are left out of the context rather than
        /// seeded as empty strings.
        /// </summary>
        public Task StartPreSessionWorkflowFromUriAsync(string registrationCode, string? username, string? mfaCode)
        {
            ThrowIf.Argument.IsNull(registrationCode, nameof(registrationCode));

            _logger.Info("[MainWindowViewModel] URI-launched workflow — RegCode resolved, Username={HasUser}, MFA={HasMfa}",
                new object[] { !string.IsNullOrWhiteSpace(username), !string.IsNullOrWhiteSpace(mfaCode) });

            MountSwitchingSkeletonForRegCode(registrationCode);

            _metricsSink.Record("Application", "UriTrigger", 1);
            _metricsSink.Record("Application", "UriTriggerRegCode", 1);
            if (!string.IsNullOrWhiteSpace(username))
            {
                _metricsSink.Record("Application", "UriTriggerUsername", 1);
            }
            if (!string.IsNullOrWhiteSpace(mfaCode))
            {
                _metricsSink.Record("Application", "UriTriggerMfa", 1);
            }

            var context = new WorkflowContext();
            context.Set("RegistrationCode", registrationCode);

            var entity = FindEntityByCode(registrationCode);
            if (entity?.CustomDescription != null)
            {
                context.Set("RegistrationName", entity.CustomDescription);
            }

            if (!string.IsNullOrWhiteSpace(username))
            {
                context.Set("UriUsername", username);
            }

            if (!string.IsNullOrWhiteSpace(mfaCode))
            {
                context.Set("UriMfaCode", mfaCode);
            }

            return StartPreSessionWorkflowAsync(context);
        }

        /// <summary>
        /// Runs one pre-session workflow to its end and routes on its final state, compared as a
        /// plain string. "Completed" launches the stream. "Error" remembers the failed registration
        /// code and shows the post-auth error view. Any other final state leaves the view as the
        /// workflow left it. Cancellation and faults are logged, not rethrown, so fire-and-forget
        /// callers never observe them.
        /// </summary>
        public async Task StartPreSessionWorkflowAsync(IWorkflowContext? seededContext)
        {
            // Resetting the reconnect and manage flags and the support cache first means a new run
            // never shows controls or links left over from the previous session. The cache is
            // refilled later from the new workflow context.
            IsInReconnectState = false;
            IsManageWorkspaceAvailable = false;
            IsContactSupportAvailable = false;
            _cachedSupportLink = null;
            _cachedSupportEmail = null;

            try
            {
                _logger.Info("[MainWindowViewModel] Starting pre-session workflow (seeded={Seeded})",
                    new object[] { seededContext != null });

                // The previous run is disposed before a new one replaces it. Values needed after a
                // run were already copied into the _last* fields at launch.
                _currentExecution?.Dispose();

                var preSessionWorkflow = new WorkSpacesPreSessionWorkflow(_router,
                    _serviceFactory,
                    _endpointBuilder,
                    _messenger,
                    _settingsService,
                    _logger,
                    _certificateSigner,
                    _localization,
                    _registrationStore,
                    _orchestrator,
                    _metricsSink,
                    _metricsSessionState,
                    _metricsTransport,
                    _rememberedUsernameService,
                    _domainResolver,
                    _deviceIdentity,
                    _experienceCoordinator);

                var engine = new WorkflowEngine(_logger);
                _currentExecution = engine.Start(preSessionWorkflow, seededContext);

                await _currentExecution.Completed;

                var finalState = _currentExecution.CurrentState;
                _logger.Info("[MainWindowViewModel] Pre-session workflow completed in state: " + finalState);

                if (finalState == "Completed")
                {
                    await LaunchDcvSessionAsync(_currentExecution.Context);
                }
                else if (finalState == "Error")
                {
                    // Only a non-blank code from the failed run replaces _lastRegistrationCode, so
                    // Restart SignIn from the error view returns to the workspace that failed.
                    if (_currentExecution.Context.TryGet<string>("RegistrationCode", out var failedCode) && !string.IsNullOrWhiteSpace(failedCode))
                    {
                        _lastRegistrationCode = failedCode;
                    }
                    ShowPostAuthError(_currentExecution.Context);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("[MainWindowViewModel] Pre-session workflow was cancelled");
            }
            catch (Exception ex)
            {
                _logger.Error("[MainWindowViewModel] Pre-session workflow faulted: " + ex.Message);
            }
        }

        /// <summary>
        /// Restarts the pre-session workflow with a fallback auth method.
        /// Seeds the workflow context with the fallback auth method and the cached auth info, session context and region.
        /// </summary>
        private Task StartPreSessionWorkflowWithFallbackAuthAsync(WarpDriveAuthenticationMethod fallbackMethod)
        {
            var context = new WorkflowContext();
            if (!string.IsNullOrWhiteSpace(_lastRegistrationCode))
            {
                context.Set("RegistrationCode", _lastRegistrationCode!);
            }

            context.Set("FallbackAuthMethod", fallbackMethod);

            if (_lastGetAuthInfoResult != null)
            {
                context.Set("GetAuthInfoResult", _lastGetAuthInfoResult);
            }

            if (_lastSessionContext != null)
            {
                context.Set("SessionContext", _lastSessionContext);
            }

            if (!string.IsNullOrWhiteSpace(_lastResolvedRegionKey))
            {
                context.Set("ResolvedRegionKey", _lastResolvedRegionKey!);
            }

            _logger.Info("[MainWindowViewModel] Starting fallback auth workflow");
            return StartPreSessionWorkflowAsync(context);
        }

        /// <summary>
        /// Linear scan of the stored registrations with a case-insensitive match, returning the
        /// first hit or null. For example, "abc12" finds an entry stored as "ABC12". The list is
        /// fetched from the store on every call.
        /// </summary>
        private RegistrationCodePersistenceEntity? FindEntityByCode(string registrationCode)
        {
            var codes = _registrationStore.GetRegistrationList();
            foreach (var entity in codes)
            {
                if (entity.RegistrationCode.Equals(registrationCode, StringComparison.OrdinalIgnoreCase))
                {
                    return entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the session title and alias. A stored CustomDescription wins over the workflow's
        /// friendly name, and the registration code is the title of last resort. Code "R1",
        /// friendly "Team" and stored alias "Mine" give ("Mine", "Mine"). Code "R1" with no
        /// friendly name and no alias gives ("R1", null), so the alias is null whenever neither
        /// name is known.
        /// </summary>
        private (string title, string? alias) ResolveSessionTitle(string? registrationCode, string? contextFriendlyName)
        {
            var title = contextFriendlyName;
            var storedAlias = !string.IsNullOrWhiteSpace(registrationCode)
                ? FindEntityByCode(registrationCode!)?.CustomDescription
                : null;
            if (!string.IsNullOrWhiteSpace(storedAlias))
            {
                title = storedAlias;
            }
            return (!string.IsNullOrWhiteSpace(title) ? title! : registrationCode!, title);
        }

        /// <summary>Pre-workflow mount using the remembered default registration.</summary>
        private void MountSwitchingSkeletonForSavedDefault()
        {
            // Nothing is mounted when no current registration is stored.
            var entity = _registrationStore.GetCurrentRegistration();
            if (entity == null) return;

            MountSwitchingSkeleton(entity.RegistrationCode, entity.OrgName);
        }

        /// <summary>Pre-workflow mount for a URI-supplied reg code (if known).</summary>
        private void MountSwitchingSkeletonForRegCode(string? registrationCode)
        {
            // A blank code mounts nothing. An unknown code still mounts the skeleton, with an
            // empty OrgName.
            if (string.IsNullOrWhiteSpace(registrationCode)) return;

            var entity = FindEntityByCode(registrationCode!);
            MountSwitchingSkeleton(registrationCode!, entity?.OrgName);
        }

        /// <summary>
        /// Shows the workspace-switching view with the org name and code. Callers invoke it before
        /// a workflow starts, so the target workspace is on screen while sign-in runs.
        /// </summary>
        private void MountSwitchingSkeleton(string registrationCode, string? orgName)
        {
            var switchingParams = new Dictionary<string, object>
            {
                ["OrgName"]          = orgName ?? string.Empty,
                ["RegistrationCode"] = registrationCode,
            };
            _router.ShowWorkspaceSwitching(switchingParams, CancellationToken.None);
        }

        /// <summary>
        /// Builds the error for the post-auth error view. A structured WorkflowError from the
        /// context is used when present; otherwise a Generic error carries the legacy "LastError"
        /// string, which may be null. PopulateShellParameters adds the context's own shell
        /// parameters before routing, and the routing itself is dispatched to the UI thread.
        /// </summary>
        private void ShowPostAuthError(IWorkflowContext context)
        {
            WorkflowError error;
            if (context.TryGet<WorkflowError>(
                    "WorkflowError",
                    out var structuredError) && structuredError is not null)
            {
                error = structuredError;
            }
            else
            {
                string? legacyLastError = null;
                if (context.TryGet<string>("LastError", out var rawLastError))
                {
                    legacyLastError = rawLastError;
                }
                error = new WorkflowError(WorkflowErrorCategory.Generic, null, legacyLastError);
            }

            var parameters = new Dictionary<string, object>
            {
                ["WorkflowError"] = error,
            };
            context.PopulateShellParameters(parameters);

            _logger.Info("[MainWindowViewModel] Routing to post-auth error view (Category={Category}, Code={Code})",
                new object[] { error.Category, error.BrokerErrorCode ?? "<none>" });

            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                _router.ShowPostAuthError(parameters, CancellationToken.None);
            });
        }

        /// <summary>
        /// Turns a completed workflow context into a streaming launch. It needs the allocate
        /// result, the authenticate result and at least one resource from "GetResourcesResult". If
        /// any of these is absent, it logs and returns without routing, leaving the current view on
        /// screen. Otherwise it copies context values into fields, builds the self-service
        /// orchestrator, resolves title and username, refreshes branding and calls the launcher.
        /// </summary>
        private async Task LaunchDcvSessionAsync(IWorkflowContext context)
        {
            try
            {
                if (context.TryGet<LoginTimeTracker>(
                        "LoginTimeTracker",
                        out var tracker))
                {
                    _loginTimeTracker = tracker;
                }

                if (context.TryGet<bool>("SmartCardAuth", out var smartCardUsed))
                {
                    _lastAuthUsedSmartCard = smartCardUsed;
                }

                if (!context.TryGet<AllocateResourceResult>("AllocateResourceResult", out var allocateResult))
                {
                    _logger.Error("[MainWindowViewModel] AllocateResourceResult not found in workflow context");
                    return;
                }

                if (!context.TryGet<AuthenticateResult>("AuthenticateResult", out var authenticateResult))
                {
                    _logger.Error("[MainWindowViewModel] AuthenticateResult not found in workflow context");
                    return;
                }

                // StreamableResource is stored by the workflow in the "GetResourcesResult" key;
                // extract the first resource from the GetResourcesResult.Response list.
                StreamableResource? streamableResource = null;
                if (context.TryGet<GetResourcesResult>("GetResourcesResult", out var getResourcesResult))
                {
                    // Only the first resource of the response is used. Null-conditional access
                    // means that an absent response and an empty list both leave
                    // streamableResource null.
                    streamableResource = getResourcesResult?.Response?.FirstOrDefault();
                }

                if (streamableResource == null)
                {
                    _logger.Error("[MainWindowViewModel] StreamableResource not found in workflow context — cannot launch session");
                    return;
                }

                // Resolve the registration code for workspace info
                string? registrationCode = null;
                if (context.TryGet<string>("RegistrationCode", out var regCode))
                {
                    registrationCode = regCode;
                }
                else
                {
                    _logger.Warning("[MainWindowViewModel] Registration code not found in workflow context — workspace info will be incomplete");
                }

                // Friendly name used for the session title
                string? friendlyName = null;
                if (context.TryGet<string>("RegistrationName", out var regName))
                {
                    friendlyName = regName;
                }

                // Create the self-service orchestrator now that all dependencies are available
                _currentResource = streamableResource;
                // registrationCode is null when the context lacks it, so an empty string is passed
                // to the orchestrator instead.
                _selfServiceOrchestrator = CreateSelfServiceOrchestrator(streamableResource, authenticateResult, registrationCode ?? "");

                _logger.Info("[MainWindowViewModel] Launching DCV streaming session");

                // Capture FallbackAuthMethod before the workflow context is discarded
                if (authenticateResult.FallbackAuthMethod != null && !string.IsNullOrEmpty(authenticateResult.FallbackAuthMethod.Url))
                {
                    _fallbackAuthMethod = authenticateResult.FallbackAuthMethod;
                    _logger.Info("[MainWindowViewModel] FallbackAuthMethod captured");
                }
                else
                {
                    _fallbackAuthMethod = null;
                }

                // Capture auth context before the workflow engine discards it
                context.TryGet<GetAuthInfoResult>("GetAuthInfoResult", out var getAuthInfoResult);
                _lastGetAuthInfoResult = getAuthInfoResult;
                // These copies outlive the workflow run: the fallback-auth restart, fast
                // reconnect, manage refresh and disconnect page read them later.
                // _lastRegistrationCode is overwritten even when the context had no code, which
                // leaves it null.
                _lastSessionContext = authenticateResult.SuccessDetails?.SessionContext;
                _lastRegistrationCode = registrationCode;
                _lastAuthenticateResult = authenticateResult;
                context.TryGet<string>("ResolvedRegionKey", out _lastResolvedRegionKey);
                context.TryGet<bool>("IsSsoSession", out var isSso);
                _lastSessionIsFederated = isSso;

                // Capture DCV session ID for session history
                if (allocateResult.Response is DcvAllocatedResourceResponse dcvResponse)
                {
                    _lastLaunchedSessionId = dcvResponse.DcvSessionId;
                    _metricsSessionState.DcvSessionId = dcvResponse.DcvSessionId;
                }

                var (sessionName, titleAlias) = ResolveSessionTitle(registrationCode, friendlyName);

                // Retrieve remembered username for the session
                string? savedUserName = null;
                // A username stored in the workflow context wins, and the remembered-username
                // service is asked only when that value is blank. A service failure is logged, and
                // the launch goes ahead with a null username.
                try
                {
                    if (context.TryGet<string>("ContextKeySavedUserName", out var wfUsername)
                        && !string.IsNullOrWhiteSpace(wfUsername))
                    {
                        savedUserName = wfUsername;
                    }
                    else
                    {
                        savedUserName = await _rememberedUsernameService.GetUserName(registrationCode);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warning("[MainWindowViewModel] Failed to retrieve remembered username: {Error}", new object[] { ex.Message });
                }

                // Refresh branding before launching so the session receives the latest support link and email
                RefreshCachedBrandingSupport();

                // The log treats Success as the start of a connection attempt. Whether it connects
                // is handled later by OnDcvSessionConnected or OnDcvSessionConnectionFailed. A
                // non-success result is only logged here.
                var launchResult = _dcvSessionLauncher.Launch(
                    allocateResult,
                    authenticateResult,
                    streamableResource,
                    _lastSessionContext,
                    registrationCode,
                    sessionName,
                    titleAlias,
                    savedUserName,
                    _lastResolvedRegionKey,
                    _cachedSupportLink,
                    _cachedSupportEmail);

                if (launchResult == RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming.LaunchResult.Success)
                {
                    _logger.Info("[MainWindowViewModel] DCV session launch initiated — waiting for connection");
                }
                else
                {
                    _logger.Error("[MainWindowViewModel] DCV session launch failed: {Result}", new object[] { launchResult });
                }
            }
            catch (Exception ex)
            {
                _logger.Error("[MainWindowViewModel] Failed to launch DCV session: {Error}", new object[] { ex.Message });
            }
        }

        /// <summary>
        /// Creates the self-service orchestrator with all requirements: API factory,
        /// request context factory, and resource. Called when a session is launched or
        /// reconnected, when all data (resource, auth, endpoints) is available.
        /// </summary>
        private SelfServiceOrchestrator CreateSelfServiceOrchestrator(StreamableResource resource, AuthenticateResult authenticateResult, string registrationCode)
        {
            // 1. Create WorkspaceSelfService with logger
            var selfService = _serviceFactory.CreateWorkspaceSelfService(_logger);

            // 2. Resolve registration code
            var regCode = registrationCode ?? _settingsService.Settings.DefaultWorkSpaceCode ?? "";

            // 3. Create request context factory using BrokerEndpointResolver
            var requestContextFactory = BrokerEndpointResolver.CreateSelfServiceRequestFactory(
                resource, authenticateResult, regCode, _endpointBuilder, _logger, _lastResolvedRegionKey);

            // 4. Create and return orchestrator
            return new SelfServiceOrchestrator(resource, selfService, requestContextFactory, _logger, isPreSession: true, _metricsSink);
        }

        /// <summary>
        /// Handles the end of a stream on the dispatcher, once per session. Metrics come first. An
        /// application exit request shuts the app down. Otherwise the window is shown again. A
        /// self-service disconnect goes to status polling. A user-initiated disconnect goes to
        /// sign-in when Remember Me is off or the session was federated. Every other case shows the
        /// disconnect page.
        /// </summary>
        private void OnDcvSessionDisconnected(object? sender, SessionDisconnectedEventArgs e)
        {
            _logger.Info("[MainWindowViewModel] DCV session disconnected — Reason: {Reason}, SelfService: {IsSelfService}",
                new object[] { e.Reason, e.SelfServiceInfo != null });

            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                if (_disconnectHandled)
                {
                    _logger.Debug("[MainWindowViewModel] Duplicate disconnect callback ignored, handled already");
                    return;
                }
                _disconnectHandled = true;

                // Metrics are emitted only for the first callback of a session, because the guard
                // above returns before this line for duplicates.
                DisconnectMetricsEmitter.Emit(_metricsSink, e);

                if (e.ApplicationShutdownRequested)
                {
                    HandleApplicationExit();
                    return;
                }

                // The disconnecting status is broadcast before the window is shown again.
                _messenger.Send(new ConnectionStatusMessage("DisconnectingWorkSpace"));

                // The window was hidden by the streaming handoff. The theme is synced from
                // settings before it reappears, and Topmost is cleared explicitly.
                if (_navigationWindow is Window window)
                {
                    App.SyncThemeFromSettings();
                    window.Topmost = false;
                    window.Show();
                    window.Activate();
                }

                // If self-service operation triggered this disconnect, poll for completion
                // and reconnect. Must be checked before the UserInitiated branch.
                if (e.SelfServiceInfo != null)
                {
                    HandleSelfServiceReconnect(e.SelfServiceInfo);
                    return;
                }

                // On a user-initiated disconnect, route back to sign-in when the admin has
                // disabled Remember Me or the session is federated; otherwise show the
                // disconnect page.
                if (RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming.DisconnectReasonMapper.FromReason(e.Reason) == RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming.DisconnectReasonCategory.UserInitiated)
                {
                    // Decision table for a user-initiated disconnect. Remember Me off goes to
                    // sign-in. A federated session goes to sign-in regardless of Remember Me.
                    // Remember Me on without federation falls through to the disconnect page. For
                    // example, an SSO session on a workspace whose admin enabled Remember Me still
                    // goes to sign-in.
                    var adminRememberMeOn = IsAdminRememberMeEnabled();
                    var federatedFlow = IsFederatedAuthFlow();
                    if (!adminRememberMeOn || federatedFlow)
                    {
                        var reasonLabel = e.Reason ?? "<none>";
                        var skipReason = federatedFlow ? "federated auth flow" : "RM disabled";
                        _logger.Info(
                            "[MainWindowViewModel] User-initiated disconnect for {RegCode} (reason={Reason}) — {Skip}, routing to sign-in",
                            new object[] { _lastRegistrationCode ?? "<none>", reasonLabel, skipReason });
                        // Prefer the reg-code path so the pre-auth pane renders with workspace
                        // branding; fall back to the reg picker only if no code is cached.
                        if (!string.IsNullOrWhiteSpace(_lastRegistrationCode))
                        {
                            var context = new WorkflowContext();
                            context.Set("RegistrationCode", _lastRegistrationCode!);
                            var entity = FindEntityByCode(_lastRegistrationCode!);
                            if (entity?.CustomDescription != null)
                            {
                                context.Set("RegistrationName", entity.CustomDescription);
                            }
                            _ = StartPreSessionWorkflowAsync(context);
                        }
                        else
                        {
                            _ = StartPreSessionWorkflowAsync();
                        }
                        return;
                    }

                    _logger.Info(
                        "[MainWindowViewModel] User-initiated disconnect for {RegCode} (reason={Reason}) — RM enabled, showing disconnect page",
                        new object[] { _lastRegistrationCode ?? "<none>", e.Reason ?? "<none>" });
                }

                ShowDisconnectedPage(e.Reason);
            });
        }

        private void HandleApplicationExit()
        {
            _logger.Info("[MainWindowViewModel] User-initiated Exit — shutting down the client application");
            System.Windows.Application.Current.Shutdown();
        }

        // Admin Remember Me setting stored for the last registration code; defaults to
        // enabled when no code or setting is known.
        private bool IsAdminRememberMeEnabled()
        {
            var regCode = _lastRegistrationCode;
            if (string.IsNullOrWhiteSpace(regCode))
            {
                return true;
            }

            var entity = FindEntityByCode(regCode!);
            return entity?.RememberMeSetting?.AdminSetting ?? true;
        }

        // Federated/SSO flows always force re-prompt after a user-initiated disconnect so the user
        // can re-authenticate through their identity provider.
        private bool IsFederatedAuthFlow()
        {
            return _lastSessionIsFederated;
        }

        /// <summary>
        /// True when the cached authentication token's expiration timestamp is classified as expired.
        /// </summary>
        private bool IsCachedAuthExpired()
        {
            // An absent result or timestamp is passed as 0, and the classifier alone decides how
            // that value is treated.
            return AuthExpiryClassifier.IsTokenExpired(_lastAuthenticateResult?.SuccessDetails?.ExpirationTimestamp ?? 0);
        }

        /// <summary>
        /// Builds the disconnect page parameters from the cached _last* fields and the last
        /// workflow's branding, sets the reconnect and manage flags, and routes. Keys are added
        /// only when there is a value: RegistrationCode and WorkspaceResourceId when non-blank,
        /// IsAuthExpired and IsFederatedAuth when true. After a cancelled reconnect it is called
        /// without a reason, and the category comes from mapping null.
        /// </summary>
        private void ShowDisconnectedPage(string? rawReason = null)
        {
            var pageParams = new Dictionary<string, object>();

            var regCode = _lastRegistrationCode;
            if (!string.IsNullOrWhiteSpace(regCode))
            {
                pageParams["RegistrationCode"] = regCode!;
            }

            var resourceId = _currentResource?.ResourceId;
            if (!string.IsNullOrWhiteSpace(resourceId))
            {
                pageParams["WorkspaceResourceId"] = resourceId!;
            }

            var category = DisconnectReasonMapper.FromReason(rawReason);
            pageParams["DisconnectReasonCategory"] = category;

            if (IsCachedAuthExpired())
            {
                pageParams["IsAuthExpired"] = true;
            }

            // The timestamp is added only when positive, so a zero from an absent result adds no
            // key.
            if ((_lastAuthenticateResult?.SuccessDetails?.ExpirationTimestamp ?? 0) is long expMs && expMs > 0)
            {
                pageParams["AuthExpiryTimestampMs"] = expMs;
            }

            if (IsFederatedAuthFlow())
            {
                pageParams["IsFederatedAuth"] = true;
            }

            // Extract branding data from workflow context
            if (_currentExecution?.Context != null)
            {
                // Branding comes from the last workflow run's context. A fast reconnect does not
                // replace that context, so after reconnects it still reflects the sign-in that
                // preceded them.
                if (_currentExecution.Context.TryGet<GetAuthInfoResult>("GetAuthInfoResult", out var authInfo))
                {
                    if (!string.IsNullOrWhiteSpace(authInfo?.OrgName))
                    {
                        pageParams["OrgName"] = authInfo.OrgName;
                    }
                }

                var logoUrl = _currentExecution.Context.GetBrandingLogoUrl();
                if (logoUrl != null)
                {
                    pageParams["LogoUrl"] = logoUrl;
                }

                var loginMessages = _currentExecution.Context.GetBrandingLoginMessages();
                if (loginMessages != null)
                {
                    pageParams["LoginMessages"] = loginMessages;
                }
            }

            _logger.Info("[MainWindowViewModel] Routing to disconnected view (RegCode={RegCode}, ResourceId={ResourceId}, RawReason={RawReason}, Category={Category})",
                new object[] { regCode ?? "<none>", resourceId ?? "<none>", rawReason ?? "<none>", category });

            // With Remember Me off there is no reconnect state and no manage menu on this page.
            // With it on, the manage flags come from a popup view model built on the cached
            // resource, and IsManageWorkspaceAvailable follows that model's HasAnyAction.
            IsInReconnectState = IsAdminRememberMeEnabled();

            // Set up Manage Workspace if in reconnect state and resource is available
            if (IsInReconnectState && _currentResource != null)
            {
                var manageVm = new ManageWorkspacePopupViewModel(_currentResource);
                IsManageWorkspaceAvailable = manageVm.HasAnyAction;
                ShowManageChangeComputeType = manageVm.ShowChangeComputeType;
                ShowManageIncreaseStorage = manageVm.ShowIncreaseStorage;
                ShowManageSwitchRunningMode = manageVm.ShowSwitchRunningMode;
                ShowManageRestart = manageVm.ShowRestart;
                ShowManageRebuild = manageVm.ShowRebuild;
                ShowManageTopSeparator = manageVm.ShowTopSeparator;
            }
            else
            {
                IsManageWorkspaceAvailable = false;
            }

            _router.ShowDisconnected(pageParams, CancellationToken.None);
        }

        /// <summary>
        /// Reconnect button handler. Without a cached code or authenticate result, it restarts from
        /// the saved default. With an expired cached token, it takes the restart-sign-in path for
        /// the cached code. Only otherwise does it reuse the cached token in ReconnectSessionAsync,
        /// with no new workflow.
        /// </summary>
        private void OnRequestReconnect()
        {
            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                if (string.IsNullOrWhiteSpace(_lastRegistrationCode) || _lastAuthenticateResult == null)
                {
                    _logger.Warning("[MainWindowViewModel] RequestReconnect — missing cached auth context, falling back to sign-in");
                    _ = StartPreSessionWorkflowAsync();
                    return;
                }

                if (IsCachedAuthExpired())
                {
                    _logger.Info("[MainWindowViewModel] RequestReconnect — cached token expired, routing to login for {RegCode}", new object[] { _lastRegistrationCode });
                    OnRequestRestartSignIn();
                    return;
                }

                _logger.Info("[MainWindowViewModel] RequestReconnect — fast-path reconnect for {RegCode}", new object[] { _lastRegistrationCode });
                _ = ReconnectSessionAsync(_lastRegistrationCode!, _lastAuthenticateResult);
            });
        }

        /// <summary>
        /// Changing the registration code always bypasses the saved default and seeds
        /// ForceFreshSignIn.
        /// </summary>
        private void OnRequestChangeRegistrationCode()
        {
            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                _logger.Info("[MainWindowViewModel] RequestChangeRegistrationCode — sending user back to registration");
                _ = StartPreSessionWorkflowAsync(skipSavedRegistrationCheck: true);
            });
        }

        /// <summary>
        /// Reads the auth result and code from the last workflow context, not from the _last*
        /// fields, so after a fast reconnect it still uses the values the sign-in workflow
        /// produced. Polling needs both values; without them the user is sent to the registration
        /// page.
        /// </summary>
        private void HandleSelfServiceReconnect(SelfServiceDisconnectInfo info)
        {
            _logger.Info("[MainWindowViewModel] Intentional self-service disconnect — starting status polling for {Action}", new object[] { info.ActionType });

            // Retrieve auth context from the workflow
            AuthenticateResult? authResult = null;
            // If there is no execution or context, the null-conditional calls do not run and both
            // locals stay null.
            _currentExecution?.Context?.TryGet<AuthenticateResult>("AuthenticateResult", out authResult);

            string? regCode = null;
            _currentExecution?.Context?.TryGet<string>("RegistrationCode", out regCode);

            if (authResult != null && !string.IsNullOrEmpty(regCode))
            {
                _ = PollAndReconnectAsync(info, regCode!, authResult);
            }
            else
            {
                _logger.Warning("[MainWindowViewModel] No auth context available for status polling, falling back to registration");
                _ = StartPreSessionWorkflowAsync(skipSavedRegistrationCheck: true);
            }
        }

        /// <summary>
        /// Shows connection progress, then swaps in a status view that polls the workspace after a
        /// self-service action. A ready signal reconnects with the cached token when admin Remember
        /// Me is on, and otherwise sends the user to sign in for the same code. Polling that ends
        /// with IsComplete false, or throws, also falls back to sign-in for that code rather than
        /// to the registration picker.
        /// </summary>
        private async Task PollAndReconnectAsync(SelfServiceDisconnectInfo info, string registrationCode, AuthenticateResult authenticateResult)
        {
            try
            {
                _router.ShowConnectionProgress();

                // Show status indicator while polling
                var statusVm = new WorkSpaceStatusViewModel(_serviceFactory, _endpointBuilder, _settingsService, _logger);
                var statusView = new WorkSpaceStatusView { DataContext = statusVm };
                _navigationWindow.NavigateTo(statusView);

                // The handler is attached before polling starts, so a ready signal raised during
                // StartPollingAsync is handled. The handler hops to the dispatcher before it reads
                // the Remember Me setting.
                statusVm.ReadyToReconnect += (s, e) =>
                {
                    // Workspace is ready - determine next step based on RememberMe setting

                    _navigationWindow.Dispatcher.InvokeAsync(() =>
                    {
                        if (IsAdminRememberMeEnabled())
                        {
                            // RememberMe is ON - proceed with automatic reconnection
                            _logger.Info("[MainWindowViewModel] Workspace ready + RememberMe enabled — auto-reconnecting");

                            // For intentional disconnects, AllocateResource immediately follows status polling.
                            // No risk of state changes between polling and allocation.
                            _ = ReconnectSessionAsync(registrationCode, authenticateResult);
                        }
                        else
                        {
                            // RememberMe is OFF - require login even if the saved regCode already has a token
                            _logger.Info("[MainWindowViewModel] Workspace ready + RememberMe disabled — returning to login");
                            _ = StartPreSessionWorkflowAsync(BuildSelfServiceFallbackContext(registrationCode));
                        }
                    });
                };

                await statusVm.StartPollingAsync(info.ActionType, info.StatusMessage, registrationCode, authenticateResult, _lastResolvedRegionKey);

                // If polling ended without marking complete, navigate back
                if (!statusVm.IsComplete)
                {
                    _logger.Warning("[MainWindowViewModel] Status polling ended without success — falling back to login");
                    _ = StartPreSessionWorkflowAsync(BuildSelfServiceFallbackContext(registrationCode));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("[MainWindowViewModel] Status polling failed: {Error}", new object[] { ex.Message });
                _ = StartPreSessionWorkflowAsync(BuildSelfServiceFallbackContext(registrationCode));
            }
        }

        /// <summary>
        /// Builds a workflow context seeded with the given registration code (and friendly
        /// name if known) so the pre-session workflow can skip the registration selector
        /// and go straight to auth for that workspace. Used by browse-away paths that
        /// have a specific code in hand (self-service disconnect, rememberMe-disabled
        /// reconnect) to prevent sending the user back to the reg picker.
        /// </summary>
        private IWorkflowContext BuildSelfServiceFallbackContext(string registrationCode)
        {
            var context = new WorkflowContext();
            context.Set("RegistrationCode", registrationCode);
            var entity = FindEntityByCode(registrationCode);
            if (entity?.CustomDescription != null)
            {
                context.Set("RegistrationName", entity.CustomDescription);
            }
            return context;
        }

        /// <summary>
        /// Fast-path reconnect that reuses a cached authenticate result instead of signing in. It
        /// resolves endpoints, calls GetResources, takes the first resource, allocates it, rebuilds
        /// the self-service orchestrator and launches with the user-cancel token. Broker failures
        /// are classified with AuthExpiryClassifier: an auth failure restarts sign-in, and other
        /// failures take the saved-code route in RestartAfterFailedReconnect.
        /// </summary>
        private async Task ReconnectSessionAsync(string registrationCode, AuthenticateResult authenticateResult)
        {
            var userCancelCts = new CancellationTokenSource();
            // The new source is installed before the old one is cancelled. As a result, the old
            // source's callback compares against _reconnectCancelCts, finds it replaced, and
            // returns without showing the disconnect page.
            var previousCts = Interlocked.Exchange(ref _reconnectCancelCts, userCancelCts);
            previousCts?.Cancel();
            previousCts?.Dispose();

            CancellationToken token = userCancelCts.Token;
            // On cancel, the callback hops to the dispatcher and acts only if this source is still
            // the current one. It then drops the login timer, clears the field, disposes the
            // source and returns to the disconnect page. A cancel raised because a newer reconnect
            // replaced this one therefore does nothing.
            token.Register(() =>
            {
                _navigationWindow.Dispatcher.InvokeAsync(() =>
                {
                    if (_reconnectCancelCts != userCancelCts)
                    {
                        return;
                    }
                    _logger.Info("[MainWindowViewModel] Reconnect cancelled by user — returning to disconnect page");
                    _loginTimeTracker = null;
                    Interlocked.CompareExchange(ref _reconnectCancelCts, null, userCancelCts);
                    userCancelCts.Dispose();
                    ShowDisconnectedPage();
                });
            });

            try
            {
                // The progress view receives this source, and cancelling it takes the user-cancel
                // path registered above.
                _router.ShowConnectionProgress(userCancelCts);

                // A null endpoint list becomes an empty one, so the requests below always carry a
                // list.
                var endpointUrls = BrokerEndpointResolver.Resolve(
                    registrationCode, _endpointBuilder, _logger, "Reconnect", _lastResolvedRegionKey)
                    ?? new List<GenericEndpoint>();

                // Get resource info from broker
                var resourceConfigService = _serviceFactory.CreateResourceConfigService(_logger);
                var getResourcesRequest = new GetResourcesRequest
                {
                    ClientVersion = BrokerEndpointResolver.GetProductVersion<MainWindowViewModel>(),
                    EndpointUrls = endpointUrls,
                    ProxySettings = _settingsService.GetConnectionSettings(),
                    SessionId = authenticateResult.SuccessDetails?.SessionContext?.SessionId,
                    AuthToken = authenticateResult.SuccessDetails?.Value
                };

                // Fresh login timer for the reconnect; marked as including workspace start when allocation starts the workspace.
                _loginTimeTracker = LoginTimeTracker.StartNew(_metricsSink, isReconnect: true, isSmartCard: _lastAuthUsedSmartCard);

                _logger.Info("[MainWindowViewModel] Reconnect — calling GetResources");
                // WaitAsync stops waiting when the token is cancelled and throws
                // OperationCanceledException into the handler below. The broker call itself is not
                // given the token.
                var resourcesResult = await resourceConfigService.GetResources(getResourcesRequest).WaitAsync(token);
                // A null result, null response or empty list all count as failure, and the error
                // code decides whether sign-in restarts.
                if (resourcesResult?.Response == null || resourcesResult.Response.Count == 0)
                {
                    var authFailure = AuthExpiryClassifier.IsAuthFailure(resourcesResult?.ErrorCode);
                    _logger.Error("[MainWindowViewModel] Reconnect — GetResources returned no resources (ErrorCode={ErrorCode}, AuthFailure={AuthFailure})", new object[] { resourcesResult?.ErrorCode!, authFailure });
                    RestartAfterFailedReconnect(authFailure);
                    return;
                }

                // A non-healthy workspace is logged, but the reconnect still proceeds.
                // _currentResource is replaced before allocation, so the disconnect page and
                // manage menu use the fresh resource even if allocation fails.
                var resource = resourcesResult.Response[0];
                _currentResource = resource;
                if (resource.WorkspaceState != WorkspaceState.WORKSPACE_STATE_HEALTHY)
                {
                    _logger.Warning("[MainWindowViewModel] Reconnect — GetResources returned non-HEALTHY state: {State}. Session info will reflect actual broker state.", new object[] { resource.WorkspaceState! });
                }

                var userSessionService = _serviceFactory.CreateUserSessionService(_logger);
                var allocateRequest = new AllocateResourceRequest
                {
                    ClientVersion = BrokerEndpointResolver.GetProductVersion<MainWindowViewModel>(),
                    EndpointUrls = endpointUrls,
                    ProxySettings = _settingsService.GetConnectionSettings(),
                    SessionId = authenticateResult.SuccessDetails?.SessionContext?.SessionId,
                    AuthToken = authenticateResult.SuccessDetails?.Value,
                    ResourceId = resource.ResourceId,
                    DeviceUUID = _deviceIdentity.GetDeviceUUID(),
                    SessionContext = authenticateResult.SuccessDetails?.SessionContext
                };

                _logger.Info("[MainWindowViewModel] Reconnect — calling AllocateResource for {ResourceId}", new object[] { resource.ResourceId });
                var allocateResult = await userSessionService.PrepareSession(allocateRequest).WaitAsync(token);
                // A null or unsuccessful allocation is classified the same way as the GetResources
                // failure above.
                if (allocateResult == null || !allocateResult.Succeeded)
                {
                    var authFailure = AuthExpiryClassifier.IsAuthFailure(allocateResult?.ErrorCode);
                    _logger.Error("[MainWindowViewModel] Reconnect — AllocateResource failed (ErrorCode={ErrorCode}, AuthFailure={AuthFailure})", new object[] { allocateResult?.ErrorCode!, authFailure });
                    RestartAfterFailedReconnect(authFailure);
                    return;
                }

                // Create self-service orchestrator for the reconnected session
                _selfServiceOrchestrator = CreateSelfServiceOrchestrator(resource, authenticateResult, registrationCode ?? "");

                if (allocateResult.Response is DcvAllocatedResourceResponse dcvResponse)
                {
                    _lastLaunchedSessionId = dcvResponse.DcvSessionId;
                    _metricsSessionState.DcvSessionId = dcvResponse.DcvSessionId;
                }

                // The disconnect guard is reset before Launch; otherwise a disconnect from the new
                // session would be dropped as a duplicate of the earlier one.
                _logger.Info("[MainWindowViewModel] Reconnect — launching DCV session");

                // Reset disconnect guard so a new disconnect callback is handled after reconnect.
                _disconnectHandled = false;

                // Resolve session context
                var sessionContext = authenticateResult.SuccessDetails?.SessionContext;

                // Get remembered username
                string? savedUserName = null;
                try
                {
                    savedUserName = await _rememberedUsernameService.GetUserName(registrationCode);
                    _logger.Info("[MainWindowViewModel] Reconnect — resolved username from remembered store: {HasUsername}", new object[] { !string.IsNullOrWhiteSpace(savedUserName) });
                }
                catch (Exception ex)
                {
                    _logger.Warning("[MainWindowViewModel] Reconnect — failed to retrieve remembered username: {Error}", new object[] { ex.Message });
                }

                var (sessionName, titleAlias) = ResolveSessionTitle(registrationCode, null);

                // Last cancel check before Launch. From here on the token goes to the launcher,
                // and broker waits can no longer raise the cancellation handled below.
                token.ThrowIfCancellationRequested();

                if (allocateResult.Operation == "StartConnect")
                {
                    _loginTimeTracker?.SetIncludesWorkspaceStart();
                }

                // Launch DCV session with the new SessionToken
                var launchResult = _dcvSessionLauncher.Launch(
                    allocateResult,
                    authenticateResult,
                    resource,
                    sessionContext,
                    registrationCode,
                    sessionName,
                    titleAlias,
                    savedUserName,
                    _lastResolvedRegionKey,
                    _cachedSupportLink,
                    _cachedSupportEmail,
                    token);

                // A launch that did not start counts as a non-auth failure and is routed by saved
                // codes.
                if (launchResult == RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming.LaunchResult.Success)
                {
                    _logger.Info("[MainWindowViewModel] Reconnect — DCV session launch initiated");
                }
                else
                {
                    _logger.Error("[MainWindowViewModel] Reconnect — DCV session launch failed: {Result}", new object[] { launchResult });
                    RestartAfterFailedReconnect(authFailure: false);
                }
            }
            catch (OperationCanceledException)
            {
                // Reached if cancellation fires before _dcvSessionLauncher.Launch is invoked
                // (e.g. while awaiting the broker calls).
                _logger.Info("[MainWindowViewModel] Reconnect — cancelled by user before DCV launch");
                _loginTimeTracker = null;
                // If the token was cancelled, the registered callback does the cleanup and
                // routing. This branch therefore clears the field only when the cancellation came
                // from elsewhere, and it routes no view.
                if (!token.IsCancellationRequested)
                {
                    Interlocked.Exchange(ref _reconnectCancelCts, null)?.Dispose();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("[MainWindowViewModel] Reconnect failed: {Error}", new object[] { ex.Message });
                RestartAfterFailedReconnect(authFailure: false);
            }
        }

        /// <summary>
        /// Recovery after a failed reconnect. Mirrors OnDcvSessionConnectionFailed's
        /// route: auth failures restart sign-in, otherwise the saved-code gate picks
        /// reg-picker (no codes) vs generic error view (with codes).
        /// </summary>
        private void RestartAfterFailedReconnect(bool authFailure)
        {
            // The cancel source is cleared and disposed first, which ends this reconnect's cancel
            // handling before routing.
            Interlocked.Exchange(ref _reconnectCancelCts, null)?.Dispose();

            // An auth failure restarts from the saved default, with the switching skeleton.
            if (authFailure)
            {
                _ = StartPreSessionWorkflowAsync();
                return;
            }

            // Without saved codes there is nothing to reconnect to, so registration opens
            // directly. With saved codes, the generic error view is dispatched to the UI thread.
            switch (ResolveConnectionFailureRoute(_registrationStore.HasSavedCodes))
            {
                case ConnectionFailureRoute.ErrorView:
                    _navigationWindow.Dispatcher.InvokeAsync(ShowGenericPostAuthError);
                    break;
                case ConnectionFailureRoute.Registration:
                    _ = StartPreSessionWorkflowAsync(skipSavedRegistrationCheck: true);
                    break;
            }
        }

        /// <summary>
        /// Handles a stream that never connected. The cancel source and login timer are dropped at
        /// once on the calling thread, and the window is shown again on the dispatcher before
        /// routing. An UnsupportedCredential failure with a captured fallback method restarts
        /// sign-in with that method. Every other failure goes to the generic error view or to
        /// registration, depending on saved codes.
        /// </summary>
        private void OnDcvSessionConnectionFailed(object? sender, ConnectionFailureReason reason)
        {
            Interlocked.Exchange(ref _reconnectCancelCts, null)?.Dispose();

            _logger.Error("[MainWindowViewModel] DCV session failed to connect — Reason: {Reason}", new object[] { reason });

            // Clear the login timer
            _loginTimeTracker = null;

            // Record the connect fault unless this is an UnsupportedCredential failure
            // that is retried below with the fallback auth method.
            var unsupportedCredentialWithFallback =
                reason == ConnectionFailureReason.UnsupportedCredential &&
                _fallbackAuthMethod != null &&
                !string.IsNullOrEmpty(_fallbackAuthMethod.Url);
            // The fault is counted with the failure reason as a dimension. A failure that is
            // retried with fallback auth is not counted.
            if (!unsupportedCredentialWithFallback)
            {
                _metricsSink.Record(
                    "ConnectAttempt",
                    "Fault",
                    1,
                    dimensions: new Dictionary<string, string>
                    {
                        ["ConnectionStep"] = "Streaming",
                        ["Reason"] = reason.ToString()
                    });
            }

            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                if (_navigationWindow is Window window)
                {
                    App.SyncThemeFromSettings();
                    window.Topmost = false;
                    window.Show();
                    window.Activate();
                }

                // UnsupportedCredential with FallbackAuthMethod → re-launch workflow with fallback
                if (reason == ConnectionFailureReason.UnsupportedCredential
                    && _fallbackAuthMethod != null
                    && !string.IsNullOrEmpty(_fallbackAuthMethod.Url))
                {
                    _logger.Info("[MainWindowViewModel] UnsupportedCredential with FallbackAuthMethod — restarting workflow with fallback WarpDrive auth");
                    _ = StartPreSessionWorkflowWithFallbackAuthAsync(_fallbackAuthMethod);
                    return;
                }

                switch (ResolveConnectionFailureRoute(_registrationStore.HasSavedCodes))
                {
                    case ConnectionFailureRoute.ErrorView:
                        ShowGenericPostAuthError();
                        break;
                    case ConnectionFailureRoute.Registration:
                        // First-connect failure with nothing to reconnect to — go straight to
                        // registration, skip the workspace-switching skeleton.
                        _ = StartPreSessionWorkflowAsync(skipSavedRegistrationCheck: true);
                        break;
                }
            });
        }

        /// <summary>
        /// Routes a connection failure to the generic post-auth error view when at least one
        /// reg-code is saved, otherwise to registration.
        /// </summary>
        internal static ConnectionFailureRoute ResolveConnectionFailureRoute(bool hasSavedCodes)
        {
            // Pure mapping from the saved-code flag: true gives ErrorView, false gives
            // Registration.
            return hasSavedCodes
                ? ConnectionFailureRoute.ErrorView
                : ConnectionFailureRoute.Registration;
        }

        /// <summary>
        /// Builds a Generic error with no broker code or message, plus the cached code and resource
        /// id when they are non-blank. It runs on the caller's thread, and its callers invoke it
        /// from the dispatcher.
        /// </summary>
        private void ShowGenericPostAuthError()
        {
            var error = new WorkflowError(WorkflowErrorCategory.Generic, brokerErrorCode: null, message: null);
            var pageParams = new Dictionary<string, object>
            {
                ["WorkflowError"] = error
            };

            var regCode = _lastRegistrationCode;
            if (!string.IsNullOrWhiteSpace(regCode))
            {
                pageParams["RegistrationCode"] = regCode!;
            }

            var resourceId = _currentResource?.ResourceId;
            if (!string.IsNullOrWhiteSpace(resourceId))
            {
                pageParams["WorkspaceResourceId"] = resourceId!;
            }

            _logger.Info("[MainWindowViewModel] Reconnect failed with saved codes — routing to generic error view");
            _router.ShowPostAuthError(pageParams, CancellationToken.None);
        }

        /// <summary>
        /// Runs once the stream is up. It ends reconnect tracking and records a streaming-step
        /// success as a Fault value of 0. It stops and drops the login timer, appends the session
        /// id to history, resets the disconnect guard and starts the handoff that hides the window.
        /// Updating the registration's last-used time runs in the background.
        /// </summary>
        private void OnDcvSessionConnected(object? sender, EventArgs e)
        {
            Interlocked.Exchange(ref _reconnectCancelCts, null)?.Dispose();

            _logger.Info("[MainWindowViewModel] DCV session connected — streaming active, hiding main window");

            _metricsSink.Record(
                "ConnectAttempt",
                "Fault",
                0,
                dimensions: new Dictionary<string, string>
                {
                    ["ConnectionStep"] = "Streaming"
                });

            _loginTimeTracker?.Stop();
            _loginTimeTracker = null;

            // Record session in history
            if (!string.IsNullOrEmpty(_lastLaunchedSessionId))
            {
                _sessionHistoryStore?.AppendSessionId(_lastLaunchedSessionId!);
            }

            // Reset disconnect flag for the newly established session.
            _disconnectHandled = false;

            // Show neutral loading frame then hide the main window.
            _ = RunStreamingHandoffAsync();

            // Record the last-used time for the active registration code. Fire-and-forget;
            // persistence failures are logged and must not interrupt the live stream.
            var regCode = _lastRegistrationCode;
            if (!string.IsNullOrEmpty(regCode))
            {
                // The continuation runs on the default scheduler and only logs a fault; it does
                // not return to the UI thread.
                _registrationStore.TouchLastUsedAsync(regCode)
                    .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            _logger.Error(
                                "[MainWindowViewModel] TouchLastUsedAsync failed for {RegCode}: {Message}",
                                new object[] { regCode, t.Exception?.GetBaseException().Message! });
                        }
                    }, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Briefly presents the app window topmost with a neutral loading frame, then hides it
        /// unless a disconnect was handled in the meantime.
        /// </summary>
        private async Task RunStreamingHandoffAsync()
        {
            // Two dispatcher steps around a short delay. The first broadcasts StreamingHandoff and
            // makes the window topmost. After NeutralFramePresentDelay, the second hides the
            // window and clears Topmost. Both steps check _disconnectHandled, so if the session
            // drops during the delay, the window stays visible for the disconnect page while
            // Topmost is still cleared.
            try
            {
                await _navigationWindow.Dispatcher.InvokeAsync(() =>
                {
                    if (_disconnectHandled) return;
                    _messenger.Send(new ConnectionStatusMessage("StreamingHandoff"));
                    if (_navigationWindow is Window w)
                    {
                        w.Topmost = true;
                    }
                });

                // ConfigureAwait(false) resumes off the UI context; the second InvokeAsync brings
                // the window work back onto the dispatcher.
                await Task.Delay(NeutralFramePresentDelay).ConfigureAwait(false);

                await _navigationWindow.Dispatcher.InvokeAsync(() =>
                {
                    if (_navigationWindow is Window w)
                    {
                        if (!_disconnectHandled)
                        {
                            w.Hide();
                        }
                        w.Topmost = false;
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Warning("[MainWindowViewModel] Streaming handoff failed: {Error}", new object[] { ex.Message });
            }
        }

        /// <summary>
        /// How long the neutral frame stays up before the window hides: 250 ms.
        /// </summary>
        private static readonly TimeSpan NeutralFramePresentDelay = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// Applies a resolved client experience on the dispatcher. Trace: a result with the link
        /// hidden and Experience "CLASSIC", with no prompt shown yet, sets the flag and opens the
        /// admin-mandated dialog. The same message again does nothing. A later result that shows
        /// the link, or names "UI_2026", clears the flag so a new mismatch can prompt again.
        /// </summary>
        private void OnClientExperienceResolved(ClientExperienceResolvedMessage msg)
        {
            var result = msg.Result;

            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                ShowExperienceLink = result.ShowExperienceLink;

                var isPolicyMismatch = !result.ShowExperienceLink;
                if (isPolicyMismatch && result.Experience != "UI_2026" && !_experiencePolicyPromptShown)
                {
                    _experiencePolicyPromptShown = true;
                    _logger.Info(
                        "[ClientExperience] policy-driven mismatch — resolver wants {Target}; showing policy-mandated switch dialog.",
                        new object[] { result.Experience });
                    _metricsSink?.Record(
                        "ExperienceSwitch",
                        "ExperiencePolicyMismatchPromptShown",
                        1,
                        dimensions: new System.Collections.Generic.Dictionary<string, string>
                        {
                            ["ClientExperience"] = result.Experience,
                        });
                    PerformReturnToClassic(isAdminMandated: true);
                }
                else if (!isPolicyMismatch || result.Experience == "UI_2026")
                {
                    _experiencePolicyPromptShown = false;
                }
            });
        }

        [RelayCommand]
        private void ReturnToClassic()
        {
            PerformReturnToClassic(isAdminMandated: false);
        }

        /// <summary>
        /// Shared by the menu command and the policy prompt, and the menu-click metric is emitted
        /// in both cases. The ChangeRegistrationCode outcome opens the workspace selector instead
        /// of switching. The preference switches to classic only after confirmation. If the classic
        /// app cannot be started, the preference returns to the new UI and an error dialog appears.
        /// The app shuts down only after a successful start.
        /// </summary>
        private void PerformReturnToClassic(bool isAdminMandated)
        {
            MenuClickMetrics.Emit(_metricsSink, "ReturnToClassic");

            // Dialogs are owned by the application's main window. ShowOwnedDialog centers on
            // screen when that window is null.
            var owner = Application.Current.MainWindow;
            var outcome = ShowReturnToClassicConfirmation(owner, isAdminMandated);
            if (outcome == ReturnToClassicDialogOutcome.ChangeRegistrationCode)
            {
                _router.ShowWorkspaceSelectorForPolicyResolution();
                return;
            }
            if (outcome == ReturnToClassicDialogOutcome.Cancel)
            {
                return;
            }

            _logger.Info("[SwitchBack] Confirmed");
            _metricsSink?.Record(
                "ExperienceSwitch",
                "ExperienceLinkClicked",
                1,
                dimensions: new System.Collections.Generic.Dictionary<string, string>
                {
                    ["ClientExperience"] = "CLASSIC",
                });

            // The launcher preference is written before the classic app is started. If the write
            // reports false, nothing is launched and an error dialog is shown.
            if (!_launcherPreferenceService.SetUseNewUI(false))
            {
                _logger.Error("[MainWindowViewModel] LauncherPreferenceService.SetUseNewUI(false) returned false; aborting switch.");
                ShowOwnedDialog(owner, _localization.GetString("RETURN_TO_CLASSIC_FAILED"));
                return;
            }

            try
            {
                if (TryLaunchClassicApp())
                {
                    System.Windows.Application.Current.Shutdown();
                    return;
                }

                _logger.Error("Launcher (workspaces.exe) not found. Cannot switch to classic.");
                ShowOwnedDialog(owner, _localization.GetString("RETURN_TO_CLASSIC_NOT_FOUND"));
                _launcherPreferenceService.SetUseNewUI(true);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to switch to classic UI: {Message}", new object[] { ex.Message });
                ShowOwnedDialog(owner, _localization.GetString("RETURN_TO_CLASSIC_FAILED"));
                _launcherPreferenceService.SetUseNewUI(true);
            }
        }
        
        private enum ReturnToClassicDialogOutcome
        {
            Switch,
            Cancel,
            ChangeRegistrationCode,
        }

        /// <summary>
        /// Shows the modal dialog and maps its result. Primary always means Switch. Any other
        /// result means Cancel for a user-initiated switch but ChangeRegistrationCode for an
        /// admin-mandated one, so closing the policy dialog without switching sends the user to the
        /// workspace selector.
        /// </summary>
        private ReturnToClassicDialogOutcome ShowReturnToClassicConfirmation(Window? owner, bool isAdminMandated)
        {
            var dlg = new ReturnToClassicDialog
            {
                Owner = owner,
            };

            var title = _localization.GetString("RETURN_TO_CLASSIC_TITLE");
            if (isAdminMandated)
            {
                dlg.ConfigureAdminMandated(
                    title,
                    _localization.GetString("RETURN_TO_CLASSIC_POLICY_PROMPT"),
                    _localization.GetString("RETURN_TO_CLASSIC_SWITCH_BUTTON"),
                    _localization.GetString("RETURN_TO_CLASSIC_CHANGE_REGCODE_BUTTON"));
            }
            else
            {
                dlg.ConfigureUserInitiated(
                    title,
                    _localization.GetString("RETURN_TO_CLASSIC_PROMPT"),
                    _localization.GetString("RETURN_TO_CLASSIC_SWITCH_BUTTON"),
                    _localization.GetString("RETURN_TO_CLASSIC_STAY_BUTTON"));
            }

            dlg.ShowDialog();

            if (dlg.Result == ReturnToClassicDialogResult.Primary)
            {
                return ReturnToClassicDialogOutcome.Switch;
            }
            if (!isAdminMandated)
            {
                return ReturnToClassicDialogOutcome.Cancel;
            }
            return ReturnToClassicDialogOutcome.ChangeRegistrationCode;
        }

        /// <summary>
        /// Snapshots the current workspace's Region + SessionId into local store so the
        /// Switch-Back Feedback survey auto-populates on next classic app launch.
        /// </summary>
        internal void PersistSwitchBackFeedbackContext()
        {
            // Builds the feedback context and stores its region and session id. Any exception is
            // logged, so a failure here never stops the switch.
            try
            {
                var feedbackContext = _feedbackContextProvider.BuildContext();
                _switchBackFeedbackContextStore.TryWrite(feedbackContext.Region, feedbackContext.SessionId);
            }
            catch (Exception ex)
            {
                _logger.Warning("[SwitchBackFeedbackContext] CaptureFailed exception={ExceptionType} message={Message}", new object[] { ex.GetType().Name, ex.Message });
            }
        }

        /// <summary>
        /// Launches workspaces.exe from the install directory (parent of AppContext.BaseDirectory) with the switch-back survey flag.
        /// </summary>
        private bool TryLaunchClassicApp()
        {
            // FindLauncherPath already returns null unless the file exists, and the existence test
            // is repeated here just before use. The feedback context is written only after the
            // launcher is found and before its process starts.
            var launcherPath = FindLauncherPath();
            if (string.IsNullOrEmpty(launcherPath) || !System.IO.File.Exists(launcherPath))
                return false;

            PersistSwitchBackFeedbackContext();

            _logger.Info("[MainWindowViewModel] Launching classic app via launcher: {Path}", new object[] { launcherPath });
            _logger.Info("[MainWindowViewModel] Launching launcher with --switch-back-survey");
            // UseShellExecute starts the launcher as a separate process through the shell. Callers
            // shut this app down after a true return.
            Process.Start(new ProcessStartInfo
            {
                FileName        = launcherPath,
                Arguments       = "--switch-back-survey",
                UseShellExecute = true,
            });
            return true;
        }

        /// <summary>
        /// Modal error owned by <paramref name="owner"/> when available, centered on the owner,
        /// otherwise centered on screen.
        /// </summary>
        private void ShowOwnedDialog(Window? owner, string message)
        {
            // Reuses ReturnToClassicDialog in its error layout, with a single OK button.
            var dlg = new RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs.ReturnToClassicDialog
            {
                Owner = owner,
                WindowStartupLocation = owner != null
                    ? WindowStartupLocation.CenterOwner
                    : WindowStartupLocation.CenterScreen,
            };
            dlg.ConfigureError("Amazon WorkSpaces", message, _localization.GetString("DIALOG_BUTTON_OK"));
            dlg.ShowDialog();
        }

        /// <summary>
        /// Computes the launcher install directory via AppContext.BaseDirectory's parent
        /// (new-UI lives in a subfolder) and checks for workspaces.exe existence.
        /// </summary>
        private static string? FindLauncherPath()
        {
            // Example: a base directory of C:\App\NewUi\ is trimmed to C:\App\NewUi, whose parent
            // is C:\App, giving the launcher path inside C:\App. The trailing separator is trimmed
            // first because Path.GetDirectoryName of a path ending in a separator returns that
            // same directory, not its parent. Returns null when either step yields nothing or when
            // the file is absent.
            var appContextDir = AppContext.BaseDirectory?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.IsNullOrEmpty(appContextDir)) return null;

            var installDir = Path.GetDirectoryName(appContextDir);
            if (string.IsNullOrEmpty(installDir)) return null;

            var launcherPath = Path.Combine(installDir, "workspaces.exe");
            return System.IO.File.Exists(launcherPath) ? launcherPath : null;
        }

        [RelayCommand]
        private void OpenSettings()
        {
            MenuClickMetrics.Emit(_metricsSink, "OpenSettings");
            OpenPreferences();
        }

        [RelayCommand]
        private void OpenAbout()
        {
            // Activates an existing About window instead of opening a second one. The shared
            // tracker is checked first, then the local reference while that window is visible.
            if (SharedWindowTracker.Instance.TryActivateExisting<AboutPopupWindow>())
                return;

            if (_aboutWindow is { IsVisible: true })
            {
                _aboutWindow.Activate();
                return;
            }

            _logger.Info("[MainWindowViewModel] OpenAbout — showing AboutPopupWindow");
            var vm = new AboutPopupViewModel();
            var win = new AboutPopupWindow(vm);
            if (_navigationWindow is Window owner)
            {
                win.Owner = owner;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            win.Closed += (_, _) => _aboutWindow = null;
            _aboutWindow = win;
            SharedWindowTracker.Instance.Register<AboutPopupWindow>(win);
            win.Show();
        }

        [RelayCommand]
        private void SendFeedback()
        {
            MenuClickMetrics.Emit(_metricsSink, "OpenSendFeedback");

            // Both flyouts are closed before any window work, including when an existing popup is
            // only activated.
            IsHelpFlyoutOpen = false;
            IsMenuOpen = false;

            // Check the tracker first; it also covers a popup whose Closed callback
            // has not run yet.
            if (SharedWindowTracker.Instance.TryActivateExisting<FeedbackPopupWindow>())
            {
                _logger.Info("[MainWindowViewModel] SendFeedback — existing popup found via tracker; activating");
                return;
            }

            if (_feedbackPopup is { } existing)
            {
                _logger.Info("[MainWindowViewModel] SendFeedback — popup already open; activating");
                existing.Activate();
                return;
            }

            _logger.Info("[MainWindowViewModel] SendFeedback — showing FeedbackPopupWindow");

            // The popup receives the feedback client, service and context provider. It is owned
            // by, and centered on, the main window when the navigation window is a Window.
            var vm = new FeedbackPopupViewModel(
                _apertureClient,
                _feedbackService,
                _feedbackContextProvider);
            var popup = new FeedbackPopupWindow(vm);

            if (_navigationWindow is Window owner)
            {
                popup.Owner = owner;
                popup.EnableCenterOnOwner();
            }

            // On close, the reference is cleared so the next SendFeedback builds a fresh popup.
            popup.Closed += (_, _) =>
            {
                _feedbackPopup = null;
                // Reactivate the main window after the popup closes.
                (_navigationWindow as Window)?.Activate();
            };
            _feedbackPopup = popup;
            SharedWindowTracker.Instance.Register<FeedbackPopupWindow>(popup);
            popup.Show();
        }

        [RelayCommand]
        private void ToggleMenu()
        {
            // Throttle re-open immediately after close to prevent the flyout's popup
            // light-dismiss race from re-triggering the menu. Clicking anywhere outside
            // the flyout closes the popup AND fires our button's Click in the same input
            // cycle; 200ms rejects that spurious re-open.
            if (!IsMenuOpen && (DateTime.UtcNow - _lastMenuClosedTime).TotalMilliseconds < 200)
            {
                return;
            }
            if (!IsMenuOpen)
            {
                MenuClickMetrics.Emit(_metricsSink, "OpenWorkSpacesMenu");
            }
            // Example: the menu closed at 10.000 s, so a click at 10.150 s is ignored because 150
            // ms is under 200, while a click at 10.250 s opens it and emits the menu metric.
            // Closing is never throttled.
            IsMenuOpen = !IsMenuOpen;
        }

        [RelayCommand]
        private void TogglePreviewFlyout()
        {
            // Same 200 ms re-open throttle as ToggleMenu, using the preview flyout's close time.
            // No metric is emitted.
            if (!IsPreviewFlyoutOpen && (DateTime.UtcNow - _lastPreviewFlyoutClosedTime).TotalMilliseconds < 200)
            {
                return;
            }
            IsPreviewFlyoutOpen = !IsPreviewFlyoutOpen;
        }

        [RelayCommand]
        private void PreviewOpenReleaseNotes()
        {
            IsPreviewFlyoutOpen = false;
            _urlLauncher.TryOpenUrl("https://docs.vendor.example/userguide/windows-client.html#windows-release-notes", UrlScheme.Https);
        }

        [RelayCommand]
        private void OpenKnownLimitations()
        {
            IsPreviewFlyoutOpen = false;
            _urlLauncher.TryOpenUrl("https://docs.vendor.example/userguide/windows-client.html#windows-known-issues", UrlScheme.Https);
        }

        [RelayCommand]
        private void PreviewSendFeedback()
        {
            IsPreviewFlyoutOpen = false;
            // Closes the preview flyout and then runs SendFeedback, which also closes the menu and
            // help flyout.
            SendFeedback();
        }

        [RelayCommand]
        private void OpenPreferences()
        {
            OpenPreferencesInternal(null);
        }

        /// <summary>
        /// Open the preferences window optionally deep-linked to a specific section by
        /// AutomationKey (e.g. "Connections" for proxy settings from post-auth error view).
        /// </summary>
        private void OpenPreferencesInternal(string? initialSectionAutomationKey)
        {
            // Three guards in order: the tracker, the local IsPreferencesOpen flag, and only then
            // a new window. The tracker path hands the deep-link key to TryActivateExisting. The
            // local-guard path applies the key to the open window's view model itself.
            IsMenuOpen = false;

            // Tracker is the single source of truth — the local IsPreferencesOpen flag
            // drifts when the window closes via any path other than the Close button.
            if (SettingsWindowTracker.Instance.TryActivateExisting(initialSectionAutomationKey))
                return;

            // Local reference guard next — the tracker entry can briefly remain set while
            // the window's own Closed handler is running, and a rapid second OpenSettings
            // in that window would otherwise create a second window over the first.
            if (IsPreferencesOpen)
            {
                _preferencesWindow?.Activate();

                if (_preferencesWindow?.DataContext is SettingsWindowViewModel existingVm &&
                    !string.IsNullOrWhiteSpace(initialSectionAutomationKey))
                {
                    ApplyDeepLinkSection(existingVm, initialSectionAutomationKey);
                }

                return;
            }

            // The flag is set before the window is built, so a call arriving during construction
            // takes the local-guard path. The Closed handler resets the flag, clears the reference
            // and disposes the view model.
            IsPreferencesOpen = true;

            var vm = new SettingsWindowViewModel(
                _settingsService,
                _localization,
                _deviceIdentity,
                _onDemandOrchestrator,
                _registrationStore,
                new MonitorEnumerator(),
                _lastRegistrationCode,
                false,
                _metricsSink);

            // The section is selected before the window is shown, so the window opens on it.
            if (!string.IsNullOrWhiteSpace(initialSectionAutomationKey))
            {
                ApplyDeepLinkSection(vm, initialSectionAutomationKey);
            }

            var win = new SettingsWindow { DataContext = vm };

            if (_navigationWindow is Window owner)
            {
                win.Owner = owner;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            win.Closed += (_, _) =>
            {
                IsPreferencesOpen     = false;
                _preferencesWindow    = null;
                vm?.Dispose();
            };

            _preferencesWindow = win;
            SettingsWindowTracker.Instance.Register(win);
            win.Show();
        }

        private void ApplyDeepLinkSection(SettingsWindowViewModel vm, string automationKey)
        {
            if (string.IsNullOrEmpty(automationKey))
            {
                return;
            }

            // The key must match a section's AutomationKey exactly, as an ordinal and
            // case-sensitive comparison, so "connections" would not match "Connections". A match
            // is selected with SelectSectionSilently. An unknown key leaves the default section
            // and logs a warning.
            var target = vm.Sections.FirstOrDefault(
                s => string.Equals(s.AutomationKey, automationKey, StringComparison.Ordinal));
            if (target != null)
            {
                vm.SelectSectionSilently(target);
            }
            else
            {
                _logger.Warning($"[MainWindowViewModel] Deep-link section '{automationKey}' not found; opening default tab");
            }
        }

        /// <summary>
        /// Post-auth error view asked us to open Connections settings. Route through the regular
        /// Preferences dialog with Connections pre-selected.
        /// </summary>
        private void OnRequestOpenConnectionSettings()
        {
            // Dispatched so that the preferences window is created on the UI thread, opening on
            // the "Connections" section.
            _navigationWindow.Dispatcher.InvokeAsync(() =>
            {
                _logger.Info("[MainWindowViewModel] Request to open connection settings (from post-auth error)");
                OpenPreferencesInternal("Connections");
            });
        }

        [RelayCommand]
        private void MenuAbout()
        {
            MenuClickMetrics.Emit(_metricsSink, "AboutWorkSpaces");
            IsMenuOpen = false;
            OpenAbout();
        }


        [ObservableProperty]
        private bool _isManageWorkspaceAvailable;

        [ObservableProperty]
        private bool _isManageFlyoutOpen;

        [ObservableProperty]
        private bool _showManageChangeComputeType;

        [ObservableProperty]
        private bool _showManageIncreaseStorage;

        [ObservableProperty]
        private bool _showManageSwitchRunningMode;

        [ObservableProperty]
        private bool _showManageRestart;

        [ObservableProperty]
        private bool _showManageRebuild;

        [ObservableProperty]
        private bool _showManageTopSeparator;

        /// <summary>
        /// Closing the menu records the time for the re-open throttle and closes the help and
        /// manage sub-flyouts with it. Opening the menu refreshes the support cache, so Contact
        /// Support reflects the current workflow's branding each time the menu appears.
        /// </summary>
        partial void OnIsMenuOpenChanged(bool value)
        {
            if (!value)
            {
                _lastMenuClosedTime = DateTime.UtcNow;
                IsHelpFlyoutOpen = false;
                IsManageFlyoutOpen = false;
            }
            else
            {
                RefreshCachedBrandingSupport();
            }
        }

        /// <summary>
        /// Each opening of the manage flyout starts a background refresh. The flyout shows the
        /// current flags until that refresh updates them.
        /// </summary>
        partial void OnIsManageFlyoutOpenChanged(bool value)
        {
            if (value)
            {
                _ = RefreshManageActionsAsync();
            }
        }

        partial void OnIsPreviewFlyoutOpenChanged(bool value)
        {
            if (!value)
            {
                _lastPreviewFlyoutClosedTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Re-query broker for updated resource state and refresh manage availability flags.
        /// Called each time the manage flyout opens.
        /// </summary>
        private async Task RefreshManageActionsAsync()
        {
            // Needs a cached authenticate result and code; without them it returns, and the flags
            // stay as they are. Only a response with at least one resource changes anything: the
            // first resource replaces _currentResource, and the flags are recomputed from it. An
            // empty response or a thrown error leaves everything unchanged. There is no
            // ConfigureAwait(false), so the updates run on the context that started the call.
            if (_lastAuthenticateResult == null || string.IsNullOrEmpty(_lastRegistrationCode))
                return;

            try
            {
                var endpointUrls = BrokerEndpointResolver.Resolve(
                    _lastRegistrationCode!, _endpointBuilder, _logger, "ManageRefresh", _lastResolvedRegionKey)
                    ?? new List<GenericEndpoint>();
                var resourceConfigService = _serviceFactory.CreateResourceConfigService(_logger);
                var getResourcesRequest = new GetResourcesRequest
                {
                    ClientVersion = BrokerEndpointResolver.GetProductVersion<MainWindowViewModel>(),
                    EndpointUrls = endpointUrls,
                    ProxySettings = _settingsService.GetConnectionSettings(),
                    SessionId = _lastAuthenticateResult.SuccessDetails?.SessionContext?.SessionId,
                    AuthToken = _lastAuthenticateResult.SuccessDetails?.Value
                };

                var resourcesResult = await resourceConfigService.GetResources(getResourcesRequest);
                // The property pattern matches only a non-null response whose Count is above zero.
                if (resourcesResult?.Response is { Count: > 0 } resources)
                {
                    var resource = resources[0];
                    _currentResource = resource;

                    var vm = new ManageWorkspacePopupViewModel(resource);
                    ShowManageChangeComputeType = vm.ShowChangeComputeType;
                    ShowManageIncreaseStorage = vm.ShowIncreaseStorage;
                    ShowManageSwitchRunningMode = vm.ShowSwitchRunningMode;
                    ShowManageRestart = vm.ShowRestart;
                    ShowManageRebuild = vm.ShowRebuild;
                    ShowManageTopSeparator = vm.ShowTopSeparator;
                    IsManageWorkspaceAvailable = vm.HasAnyAction;
                }
            }
            catch (Exception ex)
            {
                _logger.Warning("[MainWindowViewModel] RefreshManageActions failed: {Error}", new object[] { ex.Message });
            }
        }

        [RelayCommand]
        private void ManageChangeComputeType() => ExecuteManageAction(WorkspaceSelfServiceAction.ChangeComputeType);

        [RelayCommand]
        private void ManageIncreaseStorage() => ExecuteManageAction(WorkspaceSelfServiceAction.IncreaseVolumeSize);

        [RelayCommand]
        private void ManageSwitchRunningMode() => ExecuteManageAction(WorkspaceSelfServiceAction.ModifyRunningModeProperties);

        [RelayCommand]
        private void ManageRestart() => ExecuteManageAction(WorkspaceSelfServiceAction.Reboot);

        [RelayCommand]
        private void ManageRebuild() => ExecuteManageAction(WorkspaceSelfServiceAction.Rebuild);

        [ObservableProperty]
        private bool _isUpdateToastVisible;

        [ObservableProperty]
        private string _updateToastTitle = string.Empty;

        [ObservableProperty]
        private bool _isContactSupportAvailable;

        [RelayCommand]
        private void DismissUpdateToast()
        {
            IsUpdateToastVisible = false;
        }

        [RelayCommand]
        private void OpenReleaseNotes()
        {
            try
            {
                _urlLauncher.TryOpenUrl("https://docs.vendor.example/userguide/windows-client.html#windows-release-notes", UrlScheme.Https);
            }
            catch (Exception ex)
            {
                _logger.Warning("[MainWindowViewModel] Failed to open release notes: {Error}", new object[] { ex.Message });
            }
        }

        /// <summary>
        /// Closes both flyouts, then asks the current self-service orchestrator to show the dialog
        /// for the action. Before the first launch the orchestrator is null, and nothing opens.
        /// </summary>
        private void ExecuteManageAction(WorkspaceSelfServiceAction action)
        {
            _logger.Info("[MainWindowViewModel] ManageAction selected: {Action}", new object[] { action });
            IsManageFlyoutOpen = false;
            IsMenuOpen = false;
            _selfServiceOrchestrator?.ShowDialog(action);
        }

        /// <summary>
        /// Async relay command. It checks the shared tracker, then the local window while it is
        /// visible, then requires a current resource; with no resource it logs and opens nothing. A
        /// failed username lookup is logged, and the panel opens without a username.
        /// </summary>
        [RelayCommand]
        private async Task MenuMyWorkspaces()
        {
            MenuClickMetrics.Emit(_metricsSink, "AboutMyWorkSpace");
            IsMenuOpen = false;

            // Tracker first — the local _myWorkspaceWindow is cleared in the Closed handler,
            // which can race with a rapid second click.
            if (SharedWindowTracker.Instance.TryActivateExisting<WorkspaceInfoPopupWindow>())
            {
                return;
            }

            if (_myWorkspaceWindow is { IsVisible: true })
            {
                _myWorkspaceWindow.Activate();
                return;
            }

            if (_currentResource == null) {
                _logger.Warning("[MainWindowViewModel] MenuMyWorkspaces — no current resource available");
                return;
            }

            _logger.Info("[MainWindowViewModel] MenuMyWorkspaces — opening workspace info panel");

            // Resolve the remembered username for the info panel.
            string? resolvedUsername = null;
            if (!string.IsNullOrWhiteSpace(_lastRegistrationCode))
            {
                try
                {
                    resolvedUsername = await _rememberedUsernameService.GetUserName(_lastRegistrationCode!);
                }
                catch (Exception ex)
                {
                    _logger.Warning("[MainWindowViewModel] MenuMyWorkspaces — failed to retrieve username: {Error}", new object[] { ex.Message });
                }
            }

            // The launcher builds the info dictionary from the cached resource, code, stored
            // description, username and session history. Status and StatusRaw are then overwritten
            // with fixed values, whatever state the resource reports.
            var info = _dcvSessionLauncher.BuildPreSessionWorkspaceInfo(
                _currentResource, _lastRegistrationCode,
                _registrationStore.GetCurrentRegistration()?.CustomDescription, resolvedUsername,
                _sessionHistoryStore);
            // Present the workspace as resuming
            info["Status"] = "Resuming";
            info["StatusRaw"] = "WORKSPACE_STATE_HEALTHY";
            _logger.Info("[MainWindowViewModel] MenuMyWorkspaces — built info with {Count} fields", new object[] { info.Count });
            var vm = new WorkspaceInfoPopupViewModel(info, null, DateTime.UtcNow);
            var win = new WorkspaceInfoPopupWindow(vm);

            if (_navigationWindow is Window owner)
            {
                win.Owner = owner;
                win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            win.Closed += (_, _) => _myWorkspaceWindow = null;
            _myWorkspaceWindow = win;
            SharedWindowTracker.Instance.Register<WorkspaceInfoPopupWindow>(win);
            win.Show();
        }

        [RelayCommand]
        private void OpenUserGuide()
        {
            MenuClickMetrics.Emit(_metricsSink, "OpenUserGuide");
            IsMenuOpen = false;
            if (!_urlLauncher.TryOpenUrl("https://docs.vendor.example/userguide/windows-client.html", UrlScheme.Https))
            {
                _logger.Warning("[MainWindow] Failed to open User Guide URL");
            }
        }

        [RelayCommand]
        private void OpenLogsSettings()
        {
            MenuClickMetrics.Emit(_metricsSink, "OpenSettings");
            IsHelpFlyoutOpen = false;
            IsMenuOpen = false;
            _logger.Info("[MainWindowViewModel] OpenLogsSettings -- opening Settings on the Logging tab");
            // Route the help-flyout "Collect logs" action through the full preferences
            // window focused on the Logging tab.
            OpenPreferencesInternal("Logging");
        }

        [RelayCommand]
        private void OpenContactSupport()
        {
            IsMenuOpen = false;
            // The link wins over the email, and the email is used only when the link is empty.
            // Mailto is allowed as an extra scheme only for the email case. With neither value,
            // nothing opens. Both values come from the cache filled by
            // RefreshCachedBrandingSupport, not from a fresh lookup.
            var url   = GetBrandingSupportLink();
            var email = GetBrandingSupportEmail();

            if (!string.IsNullOrEmpty(url))
            {
                _logger.Info("[MainWindow] Opening Contact Support URL: {Url}", new object[] { url });
                if (!_urlLauncher.TryOpenUrl(url, UrlScheme.Https))
                {
                    _logger.Warning("[MainWindow] Failed to open Contact Support URL");
                }
            }
            else if (!string.IsNullOrEmpty(email))
            {
                _logger.Info("[MainWindow] Opening Contact Support mailto: {Email}", new object[] { email });
                if (!_urlLauncher.TryOpenUrl("mailto:" + email, UrlScheme.Https, UrlScheme.Mailto))
                {
                    _logger.Warning("[MainWindow] Failed to open mailto link");
                }
            }
        }

        private string? GetBrandingSupportLink()
        {
            return _cachedSupportLink;
        }

        private string? GetBrandingSupportEmail()
        {
            return _cachedSupportEmail;
        }

        private void RefreshCachedBrandingSupport()
        {
            // The cache is overwritten only when the current context has a customization result.
            // Otherwise the previous values are kept, and they may be null after a workflow
            // restart. Contact Support is available when either the link or the email is
            // non-empty.
            if (_currentExecution?.Context != null &&
                _currentExecution.Context.TryGet<GetClientCustomizationResult>("ClientCustomizationResult", out var customization) &&
                customization != null)
            {
                _cachedSupportLink  = customization.Branding?.DeviceTypeWindows?.SupportLink;
                _cachedSupportEmail = customization.Branding?.DeviceTypeWindows?.SupportEmail;
            }

            IsContactSupportAvailable = !string.IsNullOrEmpty(_cachedSupportLink) || !string.IsNullOrEmpty(_cachedSupportEmail);
        }

        [RelayCommand]
        private void CloseWindow()
        {
            // Stops any running session and disposes the workflow run before raising
            // CloseRequested.
            _dcvSessionLauncher.Stop();
            _currentExecution?.Dispose();
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        [RelayCommand]
        private void MinimizeWindow()
        {
            MinimizeRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
#pragma warning restore CS1591
