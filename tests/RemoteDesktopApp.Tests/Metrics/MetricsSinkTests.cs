/*
 * Tests the metrics sink that MetricsSinkBuilder builds with a fixed Platform dimension, a
 * capturing transport and a one-hour batch interval. With that interval, only the tests' explicit
 * Flush calls publish anything. CapturingTransport keeps each gzip body it is given. Points unzips
 * each body, parses the request JSON, and then parses the request's MetricReport string as a
 * second JSON array of points. The tests check a point's op, metrics and merged dimensions, the
 * metrics a timed operation records for each outcome, and the dropping of throttled metric names.
 */
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Tests.Metrics;

public class MetricsSinkTests
{
    private sealed class CapturingTransport : IMetricsTransport
    {
        public List<byte[]> Bodies { get; } = new();

        /// <summary>
        /// Reports every publish as successful, so the sink has no failure path to take.
        /// </summary>
        public Task<bool> PublishAsync(byte[] gzipPayload, int apiVersion)
        {
            lock (Bodies) Bodies.Add(gzipPayload);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Clone gives each point its own data, so it stays usable apart from the document it was
        /// parsed from.
        /// </summary>
        public List<JsonElement> Points()
        {
            var points = new List<JsonElement>();
            lock (Bodies)
            {
                foreach (var body in Bodies)
                {
                    using var gz = new GZipStream(new MemoryStream(body), CompressionMode.Decompress);
                    using var reader = new StreamReader(gz, Encoding.UTF8);
                    var request = JsonDocument.Parse(reader.ReadToEnd()).RootElement;
                    // MetricReport holds the points as a JSON string, which is why it is parsed a
                    // second time.
                    var report = request.GetProperty("MetricReport").GetString()!;
                    points.AddRange(JsonDocument.Parse(report).RootElement.EnumerateArray().Select(e => e.Clone()));
                }
            }
            return points;
        }
    }

    private sealed class FixedDimensions : IDimensionProvider
    {
        public Dictionary<string, string> GetDimensions() => new() { ["Platform"] = "Windows" };
    }

    /// <summary>
    /// Names passed in are the ones the sink throttles; the default build throttles none.
    /// </summary>
    private static (IMetricsSink Sink, CapturingTransport Transport) Build(params string[] throttled)
    {
        var transport = new CapturingTransport();
        var sink = new MetricsSinkBuilder()
            .WithDimensionProvider(new FixedDimensions())
            .WithTransport(transport)
            .WithBatchInterval(TimeSpan.FromHours(1))
            .WithThrottledMetrics(throttled)
            .Build();
        return (sink, transport);
    }

    /// <summary>
    /// Metric values come back as strings, such as "1".
    /// </summary>
    private static string Metric(JsonElement point, string name) =>
        point.GetProperty("metrics").GetProperty(name).GetString()!;

    [Fact]
    public void Flush_SendsOneGzipBodyWithOpMetricsAndDimensions()
    {
        var (sink, transport) = Build();
        // The Region given with this record is merged with the provider's Platform dimension, and
        // both appear on the point.
        sink.Record("Launch", "Success", 1, new Dictionary<string, string> { ["Region"] = "us-west-2" });
        sink.Flush();

        var point = Assert.Single(transport.Points());
        // One Flush publishes one body.
        Assert.Single(transport.Bodies);
        Assert.Equal("Launch", point.GetProperty("op").GetString());
        Assert.Equal("1", Metric(point, "Success"));
        var dims = point.GetProperty("dimensions");
        Assert.Equal("us-west-2", dims.GetProperty("Region").GetString());
        Assert.Equal("Windows", dims.GetProperty("Platform").GetString());
    }

    [Fact]
    public void TimedOperation_RecordsOpTimeOnlyOnSuccess_AndErrorFaultByOutcome()
    {
        var (sink, transport) = Build();
        // Time returns a disposable; disposing it records the operation using whatever outcome was
        // set.
        using (var ok = sink.Time("Ok")) ok.SetOutcome(MetricOutcome.Success);
        using (var failed = sink.Time("Failed")) failed.SetOutcome(MetricOutcome.Error);
        using (sink.Time("NoOutcome")) { }
        sink.Flush();

        // Groups points by op and keys each point by its first metric name, which assumes each
        // point carries a single metric.
        var byOp = transport.Points().GroupBy(p => p.GetProperty("op").GetString()!)
            .ToDictionary(g => g.Key, g => g.ToDictionary(
                p => p.GetProperty("metrics").EnumerateObject().First().Name,
                p => p.GetProperty("metrics").EnumerateObject().First().Value.GetString()));

        // Success records OpTime with Error and Fault at 0. Error records Error 1 and Fault 0 with
        // no OpTime. Disposing without an outcome counts as a Fault.
        Assert.True(byOp["Ok"].ContainsKey("OpTime"));
        Assert.Equal("0", byOp["Ok"]["Error"]);
        Assert.Equal("0", byOp["Ok"]["Fault"]);
        Assert.False(byOp["Failed"].ContainsKey("OpTime"));
        Assert.Equal("1", byOp["Failed"]["Error"]);
        Assert.Equal("0", byOp["Failed"]["Fault"]);
        Assert.Equal("1", byOp["NoOutcome"]["Fault"]);
    }

    [Fact]
    public void ThrottledMetric_IsDroppedPastItsLimit_OthersPass()
    {
        // Only Crash is throttled, so Launch shows how unthrottled metrics behave.
        var (sink, transport) = Build("Crash");
        for (var i = 0; i < 3; i++)
        {
            sink.Record("App", "Crash", 1);
            sink.Record("App", "Launch", 1);
        }
        sink.Flush();

        var names = transport.Points().Select(p => p.GetProperty("metrics").EnumerateObject().First().Name).ToList();
        // Of three Crash records only one is published, while all three Launch records go through.
        Assert.Equal(1, names.Count(n => n == "Crash"));
        Assert.Equal(3, names.Count(n => n == "Launch"));
    }
}
