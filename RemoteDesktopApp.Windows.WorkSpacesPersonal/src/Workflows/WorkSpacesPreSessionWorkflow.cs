/*
 * Runs the pre-session sign-in flow as a Stateless state machine over string states and triggers:
 * it checks for a saved registration, shows registration or fetches auth info, applies client
 * customization, runs one or more authentication methods, then fetches resources and acts on one.
 * Each state gets a step object through ExecuteStep and lists where its Succeeded, Failed or
 * Cancel triggers lead. Guards read values that steps leave in the shared IWorkflowContext. Entry
 * actions copy context values into the shared MetricsSessionState and set ConnectionStep, which
 * EmitConnectAttemptIfFailed reports on reaching ShowRegistration or Error. Whether a failure
 * returns to registration or ends in Error often depends on whether the registration store holds
 * saved codes.
 */
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps;
using Stateless;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>
/// Every injected service is used in Configure or its helpers. Most go straight into step objects,
/// and the metrics state, metrics transport and registration store are also used directly by entry
/// actions and guards.
/// </summary>
public class WorkSpacesPreSessionWorkflow : IWorkflowDefinition
{
    private readonly IWorkSpacesMainRouter
        _router;

    private readonly IServiceFactory _serviceFactory;
    private readonly IEndpointBuilder _endpointBuilder;
    private readonly IMessenger _messenger;
    private readonly ISettingsService _settingsService;
    private readonly ILogger _logger;
    private readonly IDeviceCertificateSigner _certificateSigner;
    private readonly ILocalizationManager _localization;
    private readonly IRegistrationStore _registrationStore;
    private readonly LogUploaderOrchestrator _orchestrator;
    private readonly IMetricsSink _metricsSink;
    /// <summary>
    /// Entry actions fill this object piece by piece as the flow advances. Each field is
    /// overwritten only when its source value exists in the context, so otherwise an earlier value
    /// stays.
    /// </summary>
    private readonly MetricsSessionState _metricsSessionState;
    /// <summary>
    /// Gets its endpoints only in DescribeClientCustomization's entry action, once a region has
    /// been resolved from the registration code.
    /// </summary>
    private readonly WorkSpacesMetricsTransport _metricsTransport;
    private readonly IRememberedUsernameService _rememberedUsernameService;
    private readonly IDomainResolver _domainResolver;
    private readonly IDeviceIdentity _deviceIdentity;
    private readonly IClientExperienceCoordinator _experienceCoordinator;

    public WorkSpacesPreSessionWorkflow(
        IWorkSpacesMainRouter router,
        IServiceFactory serviceFactory,
        IEndpointBuilder endpointBuilder,
        IMessenger messenger,
        ISettingsService settingsService,
        ILogger logger,
        IDeviceCertificateSigner certificateSigner,
        ILocalizationManager localization,
        IRegistrationStore registrationStore,
        LogUploaderOrchestrator orchestrator,
        IMetricsSink metricsSink,
        MetricsSessionState metricsSessionState,
        WorkSpacesMetricsTransport metricsTransport,
        IRememberedUsernameService rememberedUsernameService,
        IDomainResolver domainResolver,
        IDeviceIdentity deviceIdentity,
        IClientExperienceCoordinator experienceCoordinator)
    {
        // Each dependency is rejected when null, before any field is assigned.
        ThrowIf.Argument.IsNull(router, nameof(router));
        ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
        ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
        ThrowIf.Argument.IsNull(messenger, nameof(messenger));
        ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(certificateSigner, nameof(certificateSigner));
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));
        ThrowIf.Argument.IsNull(orchestrator, nameof(orchestrator));
        ThrowIf.Argument.IsNull(metricsSink, nameof(metricsSink));
        ThrowIf.Argument.IsNull(metricsSessionState, nameof(metricsSessionState));
        ThrowIf.Argument.IsNull(metricsTransport, nameof(metricsTransport));
        ThrowIf.Argument.IsNull(rememberedUsernameService, nameof(rememberedUsernameService));
        ThrowIf.Argument.IsNull(domainResolver, nameof(domainResolver));
        ThrowIf.Argument.IsNull(deviceIdentity, nameof(deviceIdentity));
        ThrowIf.Argument.IsNull(experienceCoordinator, nameof(experienceCoordinator));

        _router = router;
        _serviceFactory = serviceFactory;
        _endpointBuilder = endpointBuilder;
        _messenger = messenger;
        _settingsService = settingsService;
        _logger = logger;
        _certificateSigner = certificateSigner;
        _localization = localization;
        _registrationStore = registrationStore;
        _orchestrator = orchestrator;
        _metricsSink = metricsSink;
        _metricsSessionState = metricsSessionState;
        _metricsTransport = metricsTransport;
        _rememberedUsernameService = rememberedUsernameService;
        _domainResolver = domainResolver;
        _deviceIdentity = deviceIdentity;
        _experienceCoordinator = experienceCoordinator;
    }

    public string Name => "WorkSpacesPreSession";
    /// <summary>
    /// Must match the first state configured in Configure, or the machine would start in a state
    /// with no step or transitions.
    /// </summary>
    public string InitialState => "CheckSavedRegistration";

    public void Configure(
        StateMachine<string, string> machine,
        IWorkflowContext context,
        CancellationToken ct)
    {
        // Step objects are built once per Configure call and reused on every entry to their state,
        // so repeated passes through ResolveAuthMethod and Authenticate run the same instances.
        var checkSavedStep = new CheckSavedRegistrationStep(_registrationStore);
        var showReg = new ShowRegistrationStep(_router);
        var getAuth = new GetAuthInfoStep(_serviceFactory, _endpointBuilder, _messenger,
            _settingsService, _logger, _localization, _rememberedUsernameService, _domainResolver);
        var persist = new PersistRegistrationStep(_registrationStore);
        var customize = new DescribeClientCustomizationStep(_serviceFactory, _endpointBuilder,
            _settingsService, _registrationStore, _logger, _metricsSink, _experienceCoordinator, _messenger);
        var resolveAuth = new ResolveAuthMethodStep(_logger);
        var sso = new SsoAuthStep(_router, _messenger, _logger);
        var browserAuth = new WebViewAuthStep(_router, _messenger, _logger, "WarpDriveAuth");
        var auth = new AuthenticateStep(_serviceFactory, _endpointBuilder,
            _settingsService, _logger, _localization);
        var resources = new GetResourcesStep(_serviceFactory, _endpointBuilder,
            _settingsService, _logger, _metricsSink);
        var allocate = new AllocateResourceStep(_serviceFactory, _endpointBuilder, _messenger,
            _router, _settingsService, _deviceIdentity, _logger);
        var deviceAuth = new DeviceAuthStep(_logger, _certificateSigner, _localization);

        // The two Succeeded guards are complementary. Stateless rejects a trigger when more than
        // one guard passes, so they must stay that way. With a fallback auth method stored, the
        // flow skips GetAuthInfo and PersistRegistration.
        machine.Configure("CheckSavedRegistration")
            .ExecuteStep(checkSavedStep, context, machine, ct)
                .PermitIf("Succeeded", "DescribeClientCustomization",
                    () => IsFallbackAuthFlow(context))
                .PermitIf("Succeeded", "GetAuthInfo",
                    () => !IsFallbackAuthFlow(context))
                .Permit("Failed", "ShowRegistration");

        // On a first visit from CheckSavedRegistration, no entry action here has set
        // ConnectionStep yet, so nothing is recorded. On a later return it reports the last step
        // that set it.
        machine.Configure("ShowRegistration")
            .OnEntry(() => EmitConnectAttemptIfFailed(context))
            .ExecuteStep(showReg, context, machine, ct)
                .Permit("Succeeded", "GetAuthInfo")
                .Permit("Cancel", "Cancelled");

        // A failure goes back to the registration screen when no codes are saved, and ends in
        // Error when some are.
        machine.Configure("GetAuthInfo")
            .ExecuteStep(getAuth, context, machine, ct)
                .Permit("Succeeded", "PersistRegistration")
                .PermitIf("Failed", "ShowRegistration", () => !HasSavedCodes())
                .PermitIf("Failed", "Error", () => HasSavedCodes())
            .OnEntry(() => context.Set("ConnectionStep", "GetAuthInfo"));

        machine.Configure("PersistRegistration")
            .ExecuteStep(persist, context, machine, ct)
                .Permit("Succeeded", "DescribeClientCustomization");

        // Succeeded enters the Authenticating superstate, whose InitialTransition moves on to
        // ResolveAuthMethod.
        machine.Configure("DescribeClientCustomization")
            .ExecuteStep(customize, context, machine, ct)
                .Permit("Succeeded", "Authenticating")
            .OnEntry(() =>
            {
                // When the auth-info result is absent or null, the session, directory, org and
                // provider fields keep their earlier values.
                if (context.TryGet<GetAuthInfoResult>("GetAuthInfoResult", out var authInfoResult) &&
                    authInfoResult is not null)
                {
                    _metricsSessionState.SessionId = authInfoResult.SessionId;
                    _metricsSessionState.DirectoryId = authInfoResult.DirectoryId;
                    _metricsSessionState.OrgName = authInfoResult.OrgName;
                    _metricsSessionState.AuthProvider = authInfoResult.GetAuthProvider();
                }

                if (context.TryGet<string>("RegistrationCode", out var regCode) && regCode is not null)
                {
                    // The TryGet result is ignored, so a missing key passes on whatever TryGet
                    // leaves in the out value.
                    context.TryGet<string>("ResolvedRegionKey", out var resolvedRegionKey);
                    var regionForMetrics = AppServices.RegistrationCodeParser.ResolveRegion(regCode, resolvedRegionKey);
                    // When ResolveRegion gives null, neither the metrics region nor the transport
                    // endpoints change. Otherwise both are set from the same resolved region, e.g.
                    // Realm "r" and EndpointRegion "e" give "r.e".
                    if (regionForMetrics is not null)
                    {
                        _metricsSessionState.Region = $"{regionForMetrics.Realm}.{regionForMetrics.EndpointRegion}";
                        _metricsTransport.SetEndpoints(_endpointBuilder.BuildMetricsEndpoints(regionForMetrics));
                    }
                }
            });

        // Inner auth method FSM.
        machine.Configure("Authenticating")
            .InitialTransition("ResolveAuthMethod")
            .Permit("Succeeded", "Completed")
            .Permit("Failed", "Error");

        // Substates handle their own triggers first. A trigger a substate doesn't configure, such
        // as Failed here or in PostAuthentication, falls through to Authenticating, which sends it
        // to Error.
        machine.Configure("ResolveAuthMethod")
            .SubstateOf("Authenticating")
            .ExecuteStep(resolveAuth, context, machine, ct)
                .PermitIf("Succeeded", "SsoAuth",
                    () => SelectedAuthMethodIs<SSOAuthenticationMethod>(context))
                .PermitIf("Succeeded", "WarpDriveAuth",
                    () => SelectedAuthMethodIs<WarpDriveAuthenticationMethod>(context))
                .PermitIf("Succeeded", "DeviceAuth",
                    () => SelectedAuthMethodIs<DeviceAuthenticationMethod>(context));

        // Exactly one Cancel guard passes. A requested auth page refresh restarts at GetAuthInfo.
        // Otherwise the flow goes to ShowRegistration without saved codes, or to Error with them.
        machine.Configure("SsoAuth")
            .SubstateOf("Authenticating")
            .ExecuteStep(sso, context, machine, ct)
                .Permit("Succeeded", "Authenticate")
                .Permit("Failed", "Error")
                .PermitIf("Cancel", "GetAuthInfo", () => IsAuthPageRefreshRequested(context))
                .PermitIf("Cancel", "ShowRegistration", () => !IsAuthPageRefreshRequested(context) && !HasSavedCodes())
                .PermitIf("Cancel", "Error", () => !IsAuthPageRefreshRequested(context) && HasSavedCodes())
            .OnEntry(() => context.Set("ConnectionStep", "SSOAuth"));

        // Routes its triggers the same way as SsoAuth. The step receives the same text as this
        // state's name.
        machine.Configure("WarpDriveAuth")
            .SubstateOf("Authenticating")
            .ExecuteStep(browserAuth, context, machine, ct)
                .Permit("Succeeded", "Authenticate")
                .Permit("Failed", "Error")
                .PermitIf("Cancel", "GetAuthInfo", () => IsAuthPageRefreshRequested(context))
                .PermitIf("Cancel", "ShowRegistration", () => !IsAuthPageRefreshRequested(context) && !HasSavedCodes())
                .PermitIf("Cancel", "Error", () => !IsAuthPageRefreshRequested(context) && HasSavedCodes())
            .OnEntry(() => context.Set("ConnectionStep", "WarpDriveAuth"));

        // A non-empty NextAuthenticationMethods list sends the flow back to ResolveAuthMethod for
        // another method. Of the Failed guards, ShowRegistration applies only to device auth with
        // no saved codes, and every other case goes to Error.
        machine.Configure("Authenticate")
            .SubstateOf("Authenticating")
            .ExecuteStep(auth, context, machine, ct)
                .PermitIf("Succeeded", "PostAuthentication", () => !HasNextAuthMethods(context))
                .PermitIf("Succeeded", "ResolveAuthMethod", () => HasNextAuthMethods(context))
                .PermitIf("Failed", "ShowRegistration", () => WasDeviceAuth(context) && !HasSavedCodes())
                .PermitIf("Failed", "Error", () => !WasDeviceAuth(context) || HasSavedCodes())
            .OnEntry(() => context.Set("ConnectionStep", "Authenticate"));

        // Starts the login timer once authentication has finished. SmartCardAuth counts as false
        // when absent. The tracker is stored so Completed can mark it later.
        machine.Configure("PostAuthentication")
            .SubstateOf("Authenticating")
            .OnEntry(() =>
                context.Set(
                    "LoginTimeTracker",
                    LoginTimeTracker.StartNew(
                        _metricsSink,
                        false,
                        context.TryGet<bool>("SmartCardAuth", out var sc) && sc)))
            .ExecuteStep(new StartLogUploaderStep(_orchestrator, _logger, _rememberedUsernameService), context, machine, ct)
                .Permit("Succeeded", "GetResources")
            .OnEntry(() =>
            {
                // The null-conditional chain stores null as LoginType when success details or
                // session context are missing.
                if (context.TryGet<AuthenticateResult>("AuthenticateResult", out var authenticateResult) &&
                    authenticateResult is not null)
                {
                    _metricsSessionState.LoginType = authenticateResult.SuccessDetails?.SessionContext?.AuthProvider;
                }
            });

        machine.Configure("GetResources")
            .ExecuteStep(resources, context, machine, ct)
                .Permit("Succeeded", "PerformResourceAction")
                .Permit("Failed", "Error")
            .OnEntry(() => context.Set("ConnectionStep", "GetResources"));

        // Cancel re-enters Authenticating, whose initial transition goes to ResolveAuthMethod, so
        // authentication runs again.
        machine.Configure("PerformResourceAction")
            .ExecuteStep(allocate, context, machine, ct)
                .Permit("Succeeded", "Completed")
                .Permit("Failed", "Error")
                .Permit("Cancel", "Authenticating")
            .OnEntry(() =>
            {
                context.Set("ConnectionStep", "Streaming");
                if (context.TryGet<GetResourcesResult>("GetResourcesResult", out var resourceResult) &&
                    resourceResult is not null)
                {
                    // The lifted comparison is false when Response is null. Only the first
                    // resource feeds the metrics.
                    if (resourceResult.Response?.Count > 0)
                    {
                        var resource = resourceResult.Response[0];
                        _metricsSessionState.ResourceId = resource.ResourceId;
                        _metricsSessionState.ResourceType = resource.ResourceType.ToString();
                        _metricsSessionState.ProtocolName = resource.Protocol.ToString();
                    }
                }
            });

        // A successful device auth still passes through Authenticate, just as the SSO and browser
        // methods do.
        machine.Configure("DeviceAuth")
            .SubstateOf("Authenticating")
            .ExecuteStep(deviceAuth, context, machine, ct)
                .Permit("Succeeded", "Authenticate")
                .PermitIf("Failed", "ShowRegistration", () => !HasSavedCodes())
                .PermitIf("Failed", "Error", () => HasSavedCodes())
            .OnEntry(() => context.Set("ConnectionStep", "DeviceAuth"));

        machine.Configure("Completed")
            .OnEntry(() =>
            {
                // Both context values must exist. The tracker is marked only when the allocation
                // operation was "StartConnect".
                if (context.TryGet<LoginTimeTracker>("LoginTimeTracker", out var tracker) &&
                    context.TryGet<AllocateResourceResult>("AllocateResourceResult", out var allocateResult) &&
                    allocateResult?.Operation == "StartConnect")
                {
                    tracker.SetIncludesWorkspaceStart();
                }
            });

        // Cancelled and Error configure no outgoing transitions, so entering either ends the flow.
        machine.Configure("Cancelled");
        machine.Configure("Error")
            .OnEntry(() => EmitConnectAttemptIfFailed(context));
    }

    private void EmitConnectAttemptIfFailed(IWorkflowContext context)
    {
        // Records nothing unless both ConnectionStep and LastError are non-empty. Otherwise it
        // records a count of 1 with the step and error text as dimensions.
        if (context.TryGet<string>("ConnectionStep", out var step) && !string.IsNullOrEmpty(step) &&
            context.TryGet<string>("LastError", out var error) && !string.IsNullOrEmpty(error))
        {
            _metricsSink.Record("ConnectAttempt", "Fault", 1d,
                new Dictionary<string, string> { ["ConnectionStep"] = step, ["Reason"] = error });
        }
    }

    /// <summary>
    /// Yields false when no method is stored or it has another type. Subclasses of T also match.
    /// </summary>
    private static bool SelectedAuthMethodIs<T>(IWorkflowContext context)
        where T : BaseAuthenticationMethod =>
        context.TryGet<BaseAuthenticationMethod>("SelectedAuthMethod", out var method) &&
        method is T;

    /// <summary>
    /// A null NextAuthenticationMethods list counts as no further methods.
    /// </summary>
    private static bool HasNextAuthMethods(IWorkflowContext context) =>
        context.TryGet<AuthenticateResult>("AuthenticateResult", out var result) &&
        result.NextAuthenticationMethods is { Count: > 0 };

    private static bool WasDeviceAuth(IWorkflowContext context) =>
        SelectedAuthMethodIs<DeviceAuthenticationMethod>(context);

    /// <summary>
    /// An absent flag counts as no refresh requested.
    /// </summary>
    private static bool IsAuthPageRefreshRequested(IWorkflowContext context) =>
        context.TryGet<bool>("AuthPageRefreshRequested", out var v) && v;

    /// <summary>
    /// True when a fallback auth method was stored in the workflow context.
    /// </summary>
    private static bool IsFallbackAuthFlow(IWorkflowContext context) =>
        context.TryGet<WarpDriveAuthenticationMethod>("FallbackAuthMethod", out _);

    /// <summary>
    /// Read each time a guard runs, so routing reflects the store's state at the moment the trigger
    /// fires.
    /// </summary>
    private bool HasSavedCodes() => _registrationStore.HasSavedCodes;
}
