using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Tests.Background;

/// <summary>The services AppBootstrap registers, built directly in a temp folder (see ProgramServices).</summary>
internal sealed class BackgroundServices : IDisposable
{
    public string AppData { get; } = Directory.CreateTempSubdirectory("background-").FullName;
    public ILogger Logger { get; } = LogManager.GetNullLogger();
    public IAppDataPaths Paths { get; }
    public IDeviceIdentity Device { get; }
    public SettingsService Settings { get; }
    public RegistrationStore Store { get; }
    public IEndpointBuilder Endpoints { get; }
    public IMetricsSink Metrics { get; }

    public BackgroundServices(StandInServer standIn)
    {
        Paths = new AppDataPaths(AppData);
        Device = new WindowsDeviceIdentity(Paths, Logger);
        Settings = new SettingsService(new JsonSettingsSerializer(), Logger, new WeakReferenceMessenger(), Path.Combine(AppData, "UserSettings.json"));
        Store = new RegistrationStore(Path.Combine(AppData, "RegistrationList.json"), Logger);
        Store.SaveRegistrationCodeAsync(ProgramServices.RegistrationCode, Regions.Beta.Name, ProgramServices.OrgName).GetAwaiter().GetResult();
        Endpoints = new StandInEndpoints(standIn);
        var transport = new WorkSpacesMetricsTransport();
        transport.SetEndpoints(Endpoints.BuildMetricsEndpoints(Regions.DefaultRegion));
        Metrics = new MetricsSinkBuilder()
            .WithDimensionProvider(new WorkSpacesPersonalDimensionProvider(Device, new ClientUserIdentity(AppData, Logger), "1.2.3",
                Settings, new MetricsSessionState(), null))
            .WithTransport(transport)
            .Build();
    }

    public static void WaitUntil(Func<bool> condition) => ProgramServices.WaitUntil(condition);

    public void Dispose()
    {
        Metrics.Dispose();
        Directory.Delete(AppData, recursive: true);
    }
}
