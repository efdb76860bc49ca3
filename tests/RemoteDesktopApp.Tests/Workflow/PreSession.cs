using System.IO;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

namespace RemoteDesktopApp.Tests.Workflow;

/// <summary>
/// The pre-session workflow with the services AppBootstrap registers, built here the same way
/// (AppBootstrap itself does not compile yet), in a temporary app-data folder, against the
/// stand-in. The user at the sign-in pages plays the WPF views.
/// </summary>
internal sealed class PreSession : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("presession-").FullName;
    private readonly ILogger _logger = LogManager.GetNullLogger();

    public PreSession(StandInServer standIn, string userName, string password)
    {
        User = new StandInUser(userName, password);
        Endpoints = new StandInEndpoints(standIn);
        var messenger = new WeakReferenceMessenger();
        Settings = new SettingsService(new JsonSettingsSerializer(), _logger, messenger, Path.Combine(_folder, "settings.json"));
        Store = new RegistrationStore(Path.Combine(_folder, "registrations.json"), _logger);
        Store.LoadAsync().GetAwaiter().GetResult();
        var appDataPaths = new AppDataPaths(_folder);
        var deviceIdentity = new WindowsDeviceIdentity(appDataPaths, _logger);
        var sessionState = new MetricsSessionState();
        var transport = new WorkSpacesMetricsTransport();
        transport.SetEndpoints(Endpoints.BuildMetricsEndpoints(Regions.DefaultRegion));
        Metrics = new MetricsSinkBuilder()
            .WithDimensionProvider(new WorkSpacesPersonalDimensionProvider(deviceIdentity,
                new ClientUserIdentity(_folder, _logger), "1.0.0", Settings, sessionState))
            .WithTransport(transport)
            .Build();
        Orchestrator = new LogUploaderOrchestrator(Store, deviceIdentity, appDataPaths,
            new LogUploaderLoggerBridge(_logger), new LogUploaderMetricsBridge(Metrics), new UploadEnabledPolicy(Settings), Metrics);
        Steps = new StepServices(new ServiceFactory(Metrics), Endpoints, messenger, Settings, _logger,
            new DeviceCertificateSigner(_logger), LocalizationManager.Instance,
            new RememberedUsernameService(_logger, new ProtectDataService(_logger), Store), new DomainResolver(Metrics, _logger));
        Workflow = new WorkSpacesPreSessionWorkflow(User, Steps.ServiceFactory, Endpoints, messenger, Settings, _logger,
            Steps.Signer, Steps.Localization, Store, Orchestrator, Metrics, sessionState, transport,
            Steps.RememberedUsernames, Steps.DomainResolver, deviceIdentity,
            new ClientExperienceCoordinator(Store, new WindowsClientExperienceRegistryReader(_logger),
                new LauncherPreferenceService(_logger, Path.Combine(_folder, "LauncherPreference.json")), _logger, Metrics));
    }

    public StandInUser User { get; }
    public StandInEndpoints Endpoints { get; }
    public SettingsService Settings { get; }
    public RegistrationStore Store { get; }
    public IMetricsSink Metrics { get; }
    public LogUploaderOrchestrator Orchestrator { get; }
    public StepServices Steps { get; }
    public WorkSpacesPreSessionWorkflow Workflow { get; }

    /// <summary>Runs the workflow as MainWindowViewModel does for a code entered or launched with.</summary>
    public async Task<IWorkflowExecution> RunAsync(string registrationCode)
    {
        var context = new WorkflowContext();
        context.Set("RegistrationCode", registrationCode);
        var execution = new WorkflowEngine(_logger).Start(Workflow, context);
        await execution.Completed.WaitAsync(TimeSpan.FromSeconds(60));
        return execution;
    }

    public void Dispose()
    {
        Orchestrator.Dispose();
        Metrics.Dispose();
        Directory.Delete(_folder, recursive: true);
    }
}

/// <summary>The services the workflow hands its steps.</summary>
internal sealed record StepServices(IServiceFactory ServiceFactory, IEndpointBuilder Endpoints, IMessenger Messenger,
    ISettingsService Settings, ILogger Logger, IDeviceCertificateSigner Signer, ILocalizationManager Localization,
    RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces.IRememberedUsernameService RememberedUsernames,
    IDomainResolver DomainResolver);
