using System.Text.Json.Nodes;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Tests.Background;

/// <summary>Every region's endpoints are the stand-in's, as the tests point the program at it.</summary>
internal sealed class StandInEndpoints(string baseUrl) : IEndpointBuilder
{
    private List<GenericEndpoint> All() => new() { new GenericEndpoint(baseUrl, EndpointType.LEGACY_IPV4) };
    public List<GenericEndpoint> BuildWsBrokerEndpoints(Region region) => All();
    public List<GenericEndpoint> BuildClientCustomizationEndpoints(Region region) => All();
    public List<GenericEndpoint> BuildDrpHealthCheckEndpoints(Region region) => All();
    public List<GenericEndpoint> BuildMetricsEndpoints(Region region) => All();
}

/// <summary>
/// The program's background services in a temp app-data folder, built as AppBootstrap.ConfigureServices
/// registers them, with the endpoints pointed at the stand-in.
/// </summary>
internal sealed class BackgroundServices : IDisposable
{
    public const string RegistrationCode = "SLbeta+ABC";
    public const string OrgName = "standin-org";

    public string AppData { get; } = Directory.CreateTempSubdirectory("background-").FullName;
    public ILogger Logger { get; } = LogManager.GetNullLogger();
    public IMessenger Messenger { get; } = new WeakReferenceMessenger();
    public IAppDataPaths Paths { get; }
    public IDeviceIdentity Device { get; }
    public SettingsService Settings { get; }
    public RegistrationStore Store { get; }
    public IEndpointBuilder Endpoints { get; }
    public IMetricsSink Metrics { get; }
    /// <summary>Each instance's metrics carry their own SessionId dimension.</summary>
    public MetricsSessionState Session { get; } = new() { SessionId = Guid.NewGuid().ToString() };

    public BackgroundServices(StandInServer standIn)
    {
        Paths = new AppDataPaths(AppData);
        Device = new WindowsDeviceIdentity(Paths, Logger);
        Settings = new SettingsService(new JsonSettingsSerializer(), Logger, Messenger, Path.Combine(AppData, "UserSettings.json"));
        Store = new RegistrationStore(Path.Combine(AppData, "RegistrationList.json"), Logger);
        Store.SaveRegistrationCodeAsync(RegistrationCode, Regions.Beta.Name, OrgName).GetAwaiter().GetResult();
        Endpoints = new StandInEndpoints(standIn.BaseUrl);

        // AppBootstrap's IMetricsSink registration.
        var transport = new WorkSpacesMetricsTransport();
        transport.SetLogger(Logger);
        transport.SetEndpoints(Endpoints.BuildMetricsEndpoints(Regions.DefaultRegion));
        var dims = new WorkSpacesPersonalDimensionProvider(Device, new ClientUserIdentity(AppData, Logger), "1.2.3",
            Settings, Session, null);
        Metrics = new MetricsSinkBuilder()
            .WithDimensionProvider(dims)
            .WithTransport(transport)
            .WithExceptionClassifier(new WorkSpacesExceptionClassifier())
            .WithDiagnosticLog((level, msg) => Logger.Info(msg))
            .WithVerbosePayload(false)
            .WithThrottledMetrics("Success", "Error", "Fault", "Crash", "UnhandledException", "UnhandledExceptionNoCrash")
            .Build();
    }

    /// <summary>The metric points of one operation that reached the stand-in from this instance.</summary>
    public async Task<List<JsonNode>> ReceivedPointsAsync(StandInServer standIn, string operation)
    {
        Metrics.Flush();
        return (await standIn.ReceivedAsync("Metrics"))
            .SelectMany(r => JsonNode.Parse((string)r!["MetricReport"]!)!.AsArray())
            .Where(p => (string?)p!["op"] == operation && (string?)p["dimensions"]!["SessionId"] == Session.SessionId)
            .Select(p => p!)
            .ToList();
    }

    public string WriteLog(string relativePath, string text)
    {
        var path = Path.Combine(AppData, "logs", relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    public static void WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        Metrics.Dispose();
        Directory.Delete(AppData, recursive: true);
    }
}
