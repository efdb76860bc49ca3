using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;

namespace RemoteDesktopApp.Tests.Background;

[Collection(ProgramContainerCollection.Name)]
public sealed class UsageMetricsTests(StandInServer standIn)
{
    [Fact]
    public async Task RecordedMetric_ReachesPutMetricsAsGzipJsonWithTheProgramsDimensions()
    {
        using var services = new ProgramServices(standIn);

        services.Metrics.Record("Launch", "Launched", 1);

        // The stand-in keeps only what it could gunzip and parse as JSON.
        var point = Assert.Single(await services.ReceivedPointsAsync(standIn, "Launch"));
        Assert.Equal("1", (string?)point["metrics"]!["Launched"]);
        var dims = point["dimensions"]!;
        Assert.Equal("WorkSpacesWindowsClient", (string?)dims["Program"]);
        // The DeviceId dimension must equal the UUID of the device identity from the same
        // container.
        Assert.Equal(services.Device.GetDeviceUUID(), (string?)dims["DeviceId"]);
    }
}
