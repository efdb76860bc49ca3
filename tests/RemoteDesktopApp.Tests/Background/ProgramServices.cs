using System.Text.Json.Nodes;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Tests.Background;

/// <summary>The background services from the program's container, with one registration saved.</summary>
internal sealed class ProgramServices : IDisposable
{
    public const string RegistrationCode = "SLbeta+ABC";
    public const string OrgName = "standin-org";

    private readonly ProgramContainer _program;

    public ProgramServices(StandInServer standIn)
    {
        _program = new ProgramContainer(standIn);
        // Blocks on the async save inside the constructor, so the registration exists before any
        // test resolves a service.
        Store.SaveRegistrationCodeAsync(RegistrationCode, Regions.Beta.Name, OrgName).GetAwaiter().GetResult();
        // Each instance's metrics carry their own SessionId dimension.
        Session.SessionId = Guid.NewGuid().ToString();
    }

    public T Get<T>() where T : notnull => _program.Get<T>();
    public string AppData => _program.AppData;
    public ILogger Logger => _program.Logger;
    public IMessenger Messenger => Get<IMessenger>();
    public IAppDataPaths Paths => Get<IAppDataPaths>();
    public IDeviceIdentity Device => Get<IDeviceIdentity>();
    public ISettingsService Settings => Get<ISettingsService>();
    public IRegistrationStore Store => Get<IRegistrationStore>();
    /// <summary>
    /// Endpoints comes from the container wrapper itself rather than through Get.
    /// </summary>
    public IEndpointBuilder Endpoints => _program.Endpoints;
    public IMetricsSink Metrics => Get<IMetricsSink>();
    public MetricsSessionState Session => Get<MetricsSessionState>();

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
        // The file goes under the logs folder in the container's app data; parent folders are
        // created first, and an existing file is overwritten.
        var path = Path.Combine(AppData, "logs", relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    public static void WaitUntil(Func<bool> condition)
    {
        // Polls every 50 ms and fails the test through Assert once 20 seconds have passed.
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            Thread.Sleep(50);
        }
    }

    public void Dispose() => _program.Dispose();
}
