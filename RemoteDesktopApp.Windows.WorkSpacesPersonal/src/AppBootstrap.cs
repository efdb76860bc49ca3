/*
 * Registers the application's object graph with the dependency-injection container:
 * infrastructure, the registration store and first-run migration, feedback, settings, metrics,
 * session launching, health checks, log upload, navigation and the page and overlay view models.
 * Nothing is built while ConfigureServices runs; each factory lambda runs the first time its
 * service is resolved, so its cost and side effects fall on whoever resolves it first. Resolving
 * the registration store runs migration and a blocking load, and resolving the metrics sink
 * configures a shared transport, so every service that depends on either pays that cost.
 * BuildOnDemandUploader is reached only through a delegate held by the on-demand upload
 * orchestrator, which reads the current registration each time the delegate runs.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Amazon.CalmeNix;
using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.LogUploader.OnDemand;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using Microsoft.Extensions.DependencyInjection;
using EUCRemoteDesktopLib.Models.WsBroker;

/// <summary>Central DI registration.</summary>
public static class AppBootstrap
{
    /// <summary>
    /// Only adds descriptors to the collection. The appDataFolder string is captured by the paths
    /// factory and later read back through IAppDataPaths.AppDataFolder by several other factories,
    /// so every service here sees the same folder.
    /// </summary>
    public static void ConfigureServices(IServiceCollection services, string appDataFolder)
    {
        // Infrastructure
        services.AddSingleton<IAppDataPaths>(_ => new AppDataPaths(appDataFolder));
        // Device and user identity are singletons, so the device UUID read here is the same one
        // the metrics dimensions, session launcher and log uploaders see.
        services.AddSingleton<IDeviceIdentity, WindowsDeviceIdentity>();
        // The user identity is stored under the same app data folder that IAppDataPaths was given.
        services.AddSingleton<IClientUserIdentity>(sp => new ClientUserIdentity(sp.GetRequiredService<IAppDataPaths>().AppDataFolder, sp.GetRequiredService<Amazon.CalmeNix.ILogger>()));
        // Registering the logger after the user identity factory that uses it is fine, because the
        // container runs factories lazily, after every registration is in place.
        services.AddSingleton<Amazon.CalmeNix.ILogger>(_ => TelemetryHelper.GetLauncherLogger());
        // IServiceFactory needs IMetricsSink, so resolving it builds the whole metrics sink and
        // everything the sink depends on.
        services.AddSingleton<IServiceFactory>(sp => new ServiceFactory(sp.GetRequiredService<IMetricsSink>()));

        // App services
        services.AddSingleton<IEndpointBuilder, EndpointBuilder>();
        // These four services are container-constructed singletons with no factory, so their
        // constructor parameters must all be resolvable from this collection.
        services.AddSingleton<IUrlLauncherService, UrlLauncherService>();
        services.AddSingleton<IAutoUpdateHelperLauncher, AutoUpdateHelperLauncher>();
        services.AddSingleton<ILauncherPreferenceService, LauncherPreferenceService>();
        services.AddSingleton<ISwitchBackFeedbackContextStore, SwitchBackFeedbackContextStore>();

        services.AddSingleton<IRegistrationStore>(sp =>
        {
            // The store is only usable after migration has run, so first-run migration must finish
            // before the store loads; both calls block the thread that first resolves
            // IRegistrationStore until they complete.
            sp.GetRequiredService<IMigrationCoordinator>().MigrateIfNeededAsync().GetAwaiter().GetResult();
            var store = new RegistrationStore(null, sp.GetRequiredService<Amazon.CalmeNix.ILogger>());
            // Loading happens inside the factory so every consumer receives a store that is
            // already populated; nothing else in this registration calls LoadAsync.
            store.LoadAsync().GetAwaiter().GetResult();
            return store;
        });
        // The interface comes from the shared library and the implementation from this app, so
        // library code asking for a certificate signer gets the app's signer.
        services.AddSingleton<EUCRemoteDesktopLib.Services.IDeviceCertificateSigner, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.DeviceCertificateSigner>();
        services.AddSingleton<IRegistrationValidator, RegistrationValidator>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces.IProtectDataService, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ProtectDataService>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces.IRememberedUsernameService, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RememberedUsernameService>();
        // The domain resolver takes IMetricsSink, so resolving it also builds the whole sink and
        // configures the metrics transport.
        services.AddSingleton<IDomainResolver>(sp => new DomainResolver(sp.GetRequiredService<IMetricsSink>(), sp.GetRequiredService<Amazon.CalmeNix.ILogger>()));

        // First-run migration
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.ISingularityFileReader, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.SingularityFileReader>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.IRegistrationListMigrator, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.RegistrationListMigrator>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.ISettingsMigrator, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.SettingsMigrator>();
        // The coordinator is resolved inside the registration store factory, so none of these
        // migration types may depend on IRegistrationStore, or resolving the store would recurse
        // into itself.
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.IMigrationCoordinator, RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.MigrationCoordinator>();

        // Aperture feedback. The endpoint configuration is always prod.
        services.AddSingleton<IApertureEndpointConfig>(_ => ApertureEndpointConfig.Prod);
        // The client and feedback service are built by the container from their constructors,
        // which receive the fixed endpoint configuration above if they ask for it.
        services.AddSingleton<IApertureClient, ApertureClient>();
        services.AddSingleton<IFeedbackService, ApertureFeedbackService>();
        services.AddSingleton<IFeedbackContextProvider, PreSessionFeedbackContextProvider>();

        services.AddSingleton<ISettingsSerializer, JsonSettingsSerializer>();
        services.AddSingleton<ISettingsService, SettingsService>();

        // Telemetry (Aperture Metrics)
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.MetricsSessionState>();
        // The transport is registered as a concrete singleton with no factory, so the logger and
        // endpoints it needs are set only when the metrics sink is first resolved.
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.WorkSpacesMetricsTransport>();
        // Building the sink pulls in settings, both identities, the endpoint builder and
        // CommandLineOptions, so none of those may depend on IMetricsSink themselves or resolution
        // will recurse.
        services.AddSingleton<Amazon.CalmeNix.Metrics.IMetricsSink>(sp =>
        {
            // The Verbose log level toggles per-metric payload logging inside the transport.
            var productVersion = System.Configuration.ConfigurationManager.AppSettings.Get("ProductVersion") ?? "unknown";
            // Session state and transport are the container's singletons, so SetLogger and
            // SetEndpoints below change the same transport instance that any other resolver of
            // WorkSpacesMetricsTransport receives.
            var sessionState = sp.GetRequiredService<MetricsSessionState>();
            var transport = sp.GetRequiredService<WorkSpacesMetricsTransport>();
            var deviceIdentity = sp.GetRequiredService<IDeviceIdentity>();
            var userIdentity = sp.GetRequiredService<IClientUserIdentity>();
            var settings = sp.GetRequiredService<ISettingsService>();
            var logger = sp.GetRequiredService<Amazon.CalmeNix.ILogger>();
            // CommandLineOptions has no registration in this method, so it must already be in the
            // collection before the sink is resolved or GetRequiredService throws.
            var cmdOptions = sp.GetRequiredService<CommandLineOptions>();
            // Only the Verbose level turns on payload logging; any other level, including more
            // detailed ones if they exist, leaves it off.
            var verbose = cmdOptions.LogLevel == LogLevel.Verbose;
            // The dimension provider holds the settings service and session state rather than
            // values read from them, together with the fixed product version string and the metric
            // app name from the command line.
            var dims = new WorkSpacesPersonalDimensionProvider(deviceIdentity, userIdentity, productVersion, settings, sessionState, cmdOptions.MetricAppName);
            transport.SetLogger(logger);
            // Metrics endpoints are always built for the default region at startup, not for the
            // region of the current registration.
            transport.SetEndpoints(sp.GetRequiredService<IEndpointBuilder>().BuildMetricsEndpoints(Regions.DefaultRegion));
            // Every diagnostic message goes to the app logger at Info level; the level argument is
            // ignored. The six metric names listed are handed to WithThrottledMetrics, and other
            // metric names are not in that list.
            return new Amazon.CalmeNix.Metrics.MetricsSinkBuilder()
                .WithDimensionProvider(dims)
                .WithTransport(transport)
                .WithExceptionClassifier(new WorkSpacesExceptionClassifier())
                .WithDiagnosticLog((level, msg) => logger.Info(msg))
                .WithVerbosePayload(verbose)
                .WithThrottledMetrics("Success", "Error", "Fault", "Crash", "UnhandledException", "UnhandledExceptionNoCrash")
                .Build();
        });

        // Process metrics take only the logger, so they can be resolved without building the
        // metrics sink.
        services.AddSingleton<IProcessMetrics>(sp =>
            new ProcessMetrics(sp.GetRequiredService<Amazon.CalmeNix.ILogger>()));

        // Registered under the concrete SessionHistoryStore type, inferred from the lambda, so
        // consumers must ask for that class rather than an interface; it keeps its data under the
        // same app data folder.
        services.AddSingleton(sp =>
            new SessionHistoryStore(
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>(),
                sp.GetRequiredService<IAppDataPaths>().AppDataFolder,
                5));

        // Registered as the concrete session launcher type. Resolving it pulls in most of the
        // graph, including the registration store, so migration and the store load run before the
        // launcher exists.
        services.AddSingleton(sp =>
        {
            var appLogger = sp.GetRequiredService<Amazon.CalmeNix.ILogger>();
            // The second logger comes from the telemetry helper, not the container, and is passed
            // alongside the app logger.
            var dcvLogger = TelemetryHelper.GetDcvLogger();
            var cmd = sp.GetRequiredService<CommandLineOptions>();
            var deviceIdentity = sp.GetRequiredService<IDeviceIdentity>();
            // The service factory is resolved once here and shared by the heartbeat delegate and
            // the self-service created below, so both use the same factory instance.
            var serviceFactory = sp.GetRequiredService<EUCRemoteDesktopLib.Services.IServiceFactory>();
            var historyStore = sp.GetRequiredService<SessionHistoryStore>();
            // The heartbeat argument is a delegate that builds a new heartbeat component for each
            // call from the context, registration code and region key the launcher supplies; the
            // other arguments are resolved from the provider when the delegate runs, giving the
            // same singletons each time. The self-service is created once, so the launcher keeps a
            // single instance.
            return new DcvSessionLauncher(
                appLogger,
                dcvLogger,
                cmd.PassThroughArgs,
                sp.GetRequiredService<IMetricsSink>(),
                sp.GetRequiredService<ISettingsService>(),
                (ctx, regCode, regionKey) => new WorkSpacesHeartbeatComponent(
                    serviceFactory,
                    sp.GetRequiredService<IEndpointBuilder>(),
                    ctx,
                    regCode,
                    appLogger,
                    regionKey,
                    sp.GetRequiredService<IMetricsSink>(),
                    sp.GetRequiredService<ISettingsService>()),
                serviceFactory.CreateWorkspaceSelfService(appLogger, deviceIdentity, historyStore),
                sp.GetRequiredService<IEndpointBuilder>(),
                serviceFactory,
                sp.GetRequiredService<ILocalizationManager>(),
                deviceIdentity,
                sp.GetRequiredService<IApertureClient>(),
                sp.GetRequiredService<IFeedbackService>(),
                sp.GetRequiredService<IRegistrationStore>(),
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.OnDemandUploadOrchestrator>(),
                sp.GetRequiredService<IAppDataPaths>(),
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.IProcessMetrics>());
        });
        // The health check service is built by the service factory, not by its constructor, so
        // resolving it also builds the metrics sink through IServiceFactory.
        services.AddSingleton<HealthCheckService>(sp =>
            sp.GetRequiredService<IServiceFactory>().CreateHealthCheckService(
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>()));

        // Health check Windows adapters
        services.AddSingleton<IHealthCheckOrchestrator, HealthCheckOrchestrator>();
        // The executor, debouncer, network status provider and reachability checker are
        // constructor-built singletons that share one instance each.
        services.AddSingleton<IHealthCheckCycleExecutor, HealthCheckCycleExecutor>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces.INetworkChangeDebouncer, NetworkChangeDebouncer>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces.INetworkStatusProvider, WindowsNetworkStatusProvider>();
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.IInternetReachabilityChecker, RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.InternetReachabilityChecker>();

        // LogUploader (orchestrator + bridge logger/metrics)
        services.AddSingleton<Amazon.CalmeNix.LogUploader.ILogUploaderLogger>(sp =>
            new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.LogUploaderLoggerBridge(
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>()));

        // The metrics bridge wraps the main sink, so log-upload metrics flow through the same
        // transport and dimensions as app metrics.
        services.AddSingleton<Amazon.CalmeNix.LogUploader.ILogUploaderMetrics>(sp =>
            new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.LogUploaderMetricsBridge(
                sp.GetRequiredService<Amazon.CalmeNix.Metrics.IMetricsSink>()));

        services.AddSingleton<Amazon.CalmeNix.LogUploader.IUploadEnabledChecker, RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.UploadEnabledPolicy>();

        // Registered as its concrete type; its constructor receives the registration store, so
        // resolving the orchestrator first triggers migration and the store load.
        services.AddSingleton(sp =>
            new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.LogUploaderOrchestrator(
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.IRegistrationStore>(),
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.IDeviceIdentity>(),
                sp.GetRequiredService<IAppDataPaths>(),
                sp.GetRequiredService<Amazon.CalmeNix.LogUploader.ILogUploaderLogger>(),
                sp.GetRequiredService<Amazon.CalmeNix.LogUploader.ILogUploaderMetrics>(),
                sp.GetRequiredService<Amazon.CalmeNix.LogUploader.IUploadEnabledChecker>(),
                sp.GetRequiredService<Amazon.CalmeNix.Metrics.IMetricsSink>()));

        // The toggle handler gets the same orchestrator singleton, so toggling auto upload acts on
        // the one orchestrator the rest of the app uses.
        services.AddSingleton<RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.AutoLogUploadToggleHandler>(sp =>
            new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.AutoLogUploadToggleHandler(
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.LogUploaderOrchestrator>(),
                sp.GetRequiredService<CommunityToolkit.Mvvm.Messaging.IMessenger>(),
                sp.GetRequiredService<Amazon.CalmeNix.LogUploader.ILogUploaderLogger>(),
                null,
                sp.GetRequiredService<Amazon.CalmeNix.Metrics.IMetricsSink>()));

        // Client Experience (Windows)
        services.AddSingleton<IClientExperienceRegistryReader>(sp =>
            new RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience.WindowsClientExperienceRegistryReader(
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>()));
        // The coordinator combines the stored registrations, the registry reader and launcher
        // preferences; all are singletons, so it shares their state with the rest of the app.
        services.AddSingleton<IClientExperienceCoordinator>(sp =>
            new RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience.ClientExperienceCoordinator(
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.IRegistrationStore>(),
                sp.GetRequiredService<IClientExperienceRegistryReader>(),
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ILauncherPreferenceService>(),
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>(),
                sp.GetRequiredService<Amazon.CalmeNix.Metrics.IMetricsSink>()));

        // OnDemandUploadOrchestrator — builds a fresh OnDemandLogUploader per call from the current registration.
        services.AddSingleton(sp =>
        {
            // Every dependency of the on-demand path is resolved once here and captured by the
            // delegate below, so later builds reuse these instances instead of going back to the
            // container.
            var logger = sp.GetRequiredService<Amazon.CalmeNix.LogUploader.ILogUploaderLogger>();
            var deviceIdentity = sp.GetRequiredService<IDeviceIdentity>();
            var appDataPaths = sp.GetRequiredService<IAppDataPaths>();
            var registrationStore = sp.GetRequiredService<IRegistrationStore>();
            var settingsService = sp.GetRequiredService<ISettingsService>();
            var metricsSink = sp.GetRequiredService<Amazon.CalmeNix.Metrics.IMetricsSink>();
            // The on-demand metrics bridge is created here rather than registered, so only this
            // orchestrator's uploaders use it.
            var onDemandMetrics = new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.OnDemandMetricsBridge(metricsSink);

            // One proxy-aware client is created from the settings at resolve time and reused by
            // every uploader; proxy settings changed later are not picked up by this client.
            System.Net.Http.HttpClient proxyAwareHttpClient =
                RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.ProxyAwareHttpClientFactory.Create(settingsService);
            // The transport is shared across calls, while the uploader around it is rebuilt for
            // each request.
            var transport = new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.OnDemandUploadTransport(
                proxyAwareHttpClient,
                registrationStore);

            // The orchestrator gets a delegate rather than an uploader; each call builds a new
            // uploader around the shared transport and returns null when no usable registration
            // exists.
            return new RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry.OnDemandUploadOrchestrator(
                () => BuildOnDemandUploader(
                    registrationStore: registrationStore,
                    deviceIdentity: deviceIdentity,
                    appDataPaths: appDataPaths,
                    transport: transport,
                    logger: logger,
                    metrics: onDemandMetrics),
                logger,
                metricsSink);
        });

        services.AddSingleton<ViewModelViewMappings>();
        // Navigation and its view-to-view-model mappings are singletons, so every page shares one
        // navigation history and one mapping table.
        services.AddSingleton<INavigationService, NavigationService>();
        // The messenger is the process-wide weak-reference default, so recipients registered with
        // it are held weakly and must be kept alive elsewhere.
        services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);

        // The localization manager is the existing singleton instance rather than one created by
        // the container.
        services.AddSingleton<ILocalizationManager>(LocalizationManager.Instance);

        // The main router is a single shared instance for the lifetime of the container.
        services.AddSingleton<IWorkSpacesMainRouter, WorkSpacesMainRouter>();

        // Dialogs
        services.AddSingleton<IConfirmRemovalDialogService, ConfirmRemovalDialogService>();

        // PostAuth recovery actions
        services.AddSingleton<IPostAuthRecoveryAction, BackToSignInRecoveryAction>();
        // Several actions are registered for one interface; code that resolves a single
        // IPostAuthRecoveryAction gets only the last one, so the resolver should take the whole
        // set.
        services.AddSingleton<IPostAuthRecoveryAction, ReturnToClassicRecoveryAction>();
        // When the resolver takes IEnumerable<IPostAuthRecoveryAction>, the container yields these
        // five actions in registration order, starting with the back-to-sign-in action.
        services.AddSingleton<IPostAuthRecoveryAction, RestartWorkspaceRecoveryAction>();
        services.AddSingleton<IPostAuthRecoveryAction, OpenConnectionSettingsRecoveryAction>();
        services.AddSingleton<IPostAuthRecoveryAction, NoOpRecoveryAction>();
        // The resolver is a singleton, so it holds the same five action instances for the whole
        // run.
        services.AddSingleton<IPostAuthRecoveryActionResolver, PostAuthRecoveryActionResolver>();

        // Page ViewModels — transient so each navigation gets a fresh instance.
        services.AddTransient<RegistrationViewModel>();
        // With transient lifetime, each resolve builds a new view model and fresh instances of
        // anything transient it depends on.
        services.AddTransient<SsoAuthViewModel>();
        services.AddTransient<WebViewAuthViewModel>();
        services.AddTransient<ConnectionProgressViewModel>();
        services.AddTransient<PostAuthErrorViewModel>();
        services.AddTransient<DisconnectedViewModel>();
        services.AddTransient<WorkspaceSwitchingViewModel>();
        services.AddTransient<PostRegistrationShellViewModel>();
        // The main window view model has no Func factory, so it is obtained by resolving it
        // directly.
        services.AddTransient<MainWindowViewModel>();

        // Lazy factories so callers creating multiple instances get each a fresh VM.
        services.AddSingleton<Func<RegistrationViewModel>>(sp => () => sp.GetRequiredService<RegistrationViewModel>());
        // Each factory captures the root provider, so every call to the returned delegate resolves
        // a new transient view model from it.
        services.AddSingleton<Func<SsoAuthViewModel>>(sp => () => sp.GetRequiredService<SsoAuthViewModel>());
        services.AddSingleton<Func<WebViewAuthViewModel>>(sp => () => sp.GetRequiredService<WebViewAuthViewModel>());
        services.AddSingleton<Func<ConnectionProgressViewModel>>(sp => () => sp.GetRequiredService<ConnectionProgressViewModel>());
        services.AddSingleton<Func<PostAuthErrorViewModel>>(sp => () => sp.GetRequiredService<PostAuthErrorViewModel>());
        services.AddSingleton<Func<DisconnectedViewModel>>(sp => () => sp.GetRequiredService<DisconnectedViewModel>());
        services.AddSingleton<Func<WorkspaceSwitchingViewModel>>(sp => () => sp.GetRequiredService<WorkspaceSwitchingViewModel>());
        services.AddSingleton<Func<PostRegistrationShellViewModel>>(sp => () => sp.GetRequiredService<PostRegistrationShellViewModel>());

        // Overlay factories — parametrized per call.
        services.AddSingleton<Func<IWorkspaceOverlayHost, string, bool, WorkspaceSelectorViewModel>>(sp =>
            (host, sessionCurrentCode, openedForPolicyResolution) => new WorkspaceSelectorViewModel(
                sp.GetRequiredService<IRegistrationStore>(),
                host,
                sessionCurrentCode,
                sp.GetRequiredService<IMessenger>(),
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>(),
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization.ILocalizationManager>(),
                sp.GetRequiredService<IConfirmRemovalDialogService>(),
                sp.GetRequiredService<IMetricsSink>(),
                openedForPolicyResolution));

        // Like the selector factory above, this builds the view model with new and resolves its
        // other arguments from the provider on each call, pairing them with the host the caller
        // passes in.
        services.AddSingleton<Func<IWorkspaceOverlayHost, AddWorkspaceViewModel>>(sp =>
            host => new AddWorkspaceViewModel(
                sp.GetRequiredService<IRegistrationStore>(),
                sp.GetRequiredService<IRegistrationValidator>(),
                host,
                sp.GetRequiredService<RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization.ILocalizationManager>(),
                sp.GetRequiredService<Amazon.CalmeNix.ILogger>(),
                sp.GetRequiredService<IMetricsSink>()));

    }

    /// <summary>Build an OnDemandLogUploader from current session state, or null when not registered.</summary>
    private static OnDemandLogUploader? BuildOnDemandUploader(
        RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.IRegistrationStore registrationStore,
        RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.IDeviceIdentity deviceIdentity,
        IAppDataPaths appDataPaths,
        OnDemandUploadTransport transport,
        Amazon.CalmeNix.LogUploader.ILogUploaderLogger logger,
        Amazon.CalmeNix.LogUploader.OnDemand.IOnDemandMetrics? metrics = null)
    {
        // The registration is read on every build, so an upload reflects the registration current
        // at that moment rather than at startup.
        var registration = registrationStore.GetCurrentRegistration();
        // Without an organisation name there is nothing to put in the upload identity, so no
        // uploader is built.
        if (registration == null || string.IsNullOrEmpty(registration.OrgName)) return null;
        // A region key that is empty or missing from Regions.All also gives null, so an unknown
        // region never produces an uploader.
        if (string.IsNullOrEmpty(registration.RegionKey) || !Regions.All.ContainsKey(registration.RegionKey)) return null;

        // For an app data folder of D:\App the three log directories are D:\App\logs and two
        // subfolders inside it, in the order listed.
        var config = new OnDemandUploadConfig
        {
            LogDirectories = new List<Amazon.CalmeNix.LogUploader.LogDirectoryConfig>
            {
                new Amazon.CalmeNix.LogUploader.LogDirectoryConfig { Path = Path.Combine(appDataPaths.AppDataFolder, "logs") },
                new Amazon.CalmeNix.LogUploader.LogDirectoryConfig { Path = Path.Combine(appDataPaths.AppDataFolder, "logs", "dcv") },
                new Amazon.CalmeNix.LogUploader.LogDirectoryConfig { Path = Path.Combine(appDataPaths.AppDataFolder, "logs", "WSP") },
            },
            Identity = new Amazon.CalmeNix.LogUploader.IdentityConfig
            {
                // An unreadable device id still uploads, with an empty device id.
                DeviceId = deviceIdentity.GetDeviceUUID() ?? string.Empty,
                OrganizationName = registration.OrgName,
            },
        };

        // The uploader is new for every build, but the transport and HttpClient inside it are the
        // ones created once at resolve time. A null metrics argument is passed through unchanged.
        return new OnDemandLogUploader(config, transport, logger, metrics);
    }
}
