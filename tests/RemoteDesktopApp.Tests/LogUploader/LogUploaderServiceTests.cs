/*
 * Runs the background log uploader, built with LogUploaderBuilder, against the StandInServer
 * fixture and a loopback port that nothing listens on. Config places two log folders, typed client
 * and wsp, and an upload store under a per-test temp root. It uses 100 to 300 ms intervals, a
 * fresh mutex name, and a circuit breaker that opens after three failures. RecordingMetrics
 * collects cycle and heartbeat reports from the uploader's thread under one lock, and each test
 * polls it with WaitFor before asserting. The tests cover endpoint fallback with archiving,
 * backoff into an open circuit, and the results that Start returns.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.CalmeNix.LogUploader;
using RemoteDesktopApp.Tests.StandIn;

namespace RemoteDesktopApp.Tests.LogUploader;

[Collection(StandInCollection.Name)]
public sealed class LogUploaderServiceTests : IDisposable
{
    private readonly StandInServer _standIn;
    private readonly string _root = Directory.CreateTempSubdirectory("loguploader-").FullName;
    /// <summary>
    /// A unique device id lets the upload assertions pick out this test's uploads from everything
    /// the shared fixture has received.
    /// </summary>
    private readonly string _deviceId = "dev-" + Guid.NewGuid().ToString("N");

    public LogUploaderServiceTests(StandInServer standIn) => _standIn = standIn;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>
    /// Keeps only cycle and heartbeat reports. Both lists share the Cycles lock, so WaitFor and the
    /// test's own lock block see them in a consistent state.
    /// </summary>
    internal sealed class RecordingMetrics : ILogUploaderMetrics
    {
        public List<UploadCycleResult> Cycles { get; } = new();
        public List<LogUploaderHeartbeat> Heartbeats { get; } = new();
        public void ReportUploadCycleCompleted(UploadCycleResult result) { lock (Cycles) Cycles.Add(result); }
        public void ReportFileUploadCompleted(FileUploadResult result) { }
        public void ReportPresignedUrlCompleted(PresignedUrlResult result) { }
        public void ReportLifecycleError(LogUploaderLifecycleEvent lifecycleEvent) { }
        public void ReportHeartbeat(LogUploaderHeartbeat heartbeat) { lock (Cycles) Heartbeats.Add(heartbeat); }

        /// <summary>
        /// Evaluates the condition under the lock every 50 ms and fails the test with an assertion
        /// once 20 seconds have passed.
        /// </summary>
        public void WaitFor(Func<RecordingMetrics, bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (true)
            {
                lock (Cycles) if (condition(this)) return;
                Assert.True(DateTime.UtcNow < deadline, "timed out waiting for the uploader");
                Thread.Sleep(50);
            }
        }
    }

    internal sealed class NullLogger : ILogUploaderLogger
    {
        public void Info(string message) { }
        public void Error(string message) { }
        public void Debug(string message) { }
    }

    /// <summary>
    /// Returns whatever flag it was built with, so a test can force Start's enabled check either
    /// way.
    /// </summary>
    private sealed class Checker(bool enabled) : IUploadEnabledChecker
    {
        public bool IsUploadEnabled() => enabled;
    }

    /// <summary>An address nothing listens on.</summary>
    private static string DeadEndpoint()
    {
        // Port 0 makes the OS pick a free port; stopping the listener at once leaves that port
        // closed, so connections to it are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    // The folders, overrides and store as LogUploaderConfigFactory lays them out under the app data folder.
    private LogUploaderConfig Config(params string[] endpoints) => new()
    {
        Identity = new IdentityConfig { DeviceId = _deviceId, OrganizationName = "standin-org" },
        Endpoints = new EndpointConfig
        {
            DiagnosticsEndpoints = endpoints.Select(url => new EndpointEntry { Url = url, Type = EndpointType.Ipv4 }).ToList(),
            Proxy = new LogUploaderProxySettings { ProxyType = LogUploaderProxyType.NoProxy },
        },
        FileSystem = new FileSystemConfig
        {
            LogDirectories = new[]
            {
                new LogDirectoryConfig { Path = Path.Combine(_root, "logs"), LogTypeOverride = "client" },
                new LogDirectoryConfig { Path = Path.Combine(_root, "logs", "dcv"), LogTypeOverride = "wsp" },
            },
            UploadStoreDirectory = Path.Combine(_root, "uploadstore"),
        },
        Timing = new TimingConfig
        {
            UploadIntervalMs = 100,
            MaxUploadIntervalMs = 300,
            MutexName = "LogUploaderTests-" + Guid.NewGuid().ToString("N"),
            CircuitBreakerThreshold = 3,
            CircuitBreakerCooldownMs = 60_000,
        },
    };

    /// <summary>
    /// Returns the full path so that a caller can backdate the file or hold it open.
    /// </summary>
    private string WriteLog(string relativePath, string text)
    {
        var path = Path.Combine(_root, "logs", relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task Cycle_UploadsEligibleFilesThroughTheAnsweringEndpointAndArchivesThem()
    {
        WriteLog("WorkSpacesClient.log", "client line");
        WriteLog(Path.Combine("dcv", "session.log"), "dcv line");
        var old = WriteLog("old.log", "old line");
        // Backdated 20 days; the assertions expect no stored marker for it.
        File.SetLastWriteTimeUtc(old, DateTime.UtcNow.AddDays(-20));
        // Still being written: the tracker defers files another handle holds.
        using var writer = new FileStream(WriteLog("writing.log", "open"), FileMode.Open, FileAccess.Write, FileShare.Read);
        var metrics = new RecordingMetrics();

        // The dead endpoint comes first, so EndpointUsed being the fixture's URL shows that the
        // uploader fell back to the second entry.
        var config = Config(DeadEndpoint(), _standIn.BaseUrl);
        // The using block disposes the service before the metrics are read, so no further cycle
        // appends while the assertions run.
        using (var service = new LogUploaderBuilder().WithConfig(config).WithLogger(new NullLogger()).WithMetrics(metrics).Build())
        {
            Assert.Equal(LogUploaderStartResult.Started, service.Start());
            // A later cycle finds nothing left to upload.
            metrics.WaitFor(m => m.Cycles.Count >= 2);
        }

        var first = metrics.Cycles[0];
        // Only WorkSpacesClient.log and dcv/session.log count: the old file and the held-open file
        // are both left out.
        Assert.Equal((2, 2, _standIn.BaseUrl), (first.FilesAttempted, first.FilesSucceeded, first.EndpointUsed));
        // The second cycle attempts nothing, because the first one archived both eligible files.
        Assert.Equal(0, metrics.Cycles[1].FilesAttempted);
        // Each upload's base64 content is decoded to text. An ordinal sort puts
        // WorkSpacesClient.log before session.log, because 'W' (0x57) sorts below 's' (0x73).
        var uploads = (await _standIn.ReceivedAsync("Uploads"))
            .Where(u => (string?)u!["DeviceId"] == _deviceId)
            .Select(u => ((string?)u!["LogName"], (string?)u["LogType"], (string?)u["OrgName"],
                Encoding.UTF8.GetString(Convert.FromBase64String((string)u["ContentBase64"]!))))
            .OrderBy(u => u.Item1, StringComparer.Ordinal)
            .ToList();
        Assert.Equal(new[]
        {
            ("WorkSpacesClient.log", "client", "standin-org", "client line"),
            ("session.log", "wsp", "standin-org", "dcv line"),
        }, uploads);
        var store = config.FileSystem.UploadStoreDirectory;
        Assert.True(File.Exists(Path.Combine(store, "WorkSpacesClient.log.stored")));
        Assert.True(File.Exists(Path.Combine(store, "session.log.stored")));
        Assert.False(File.Exists(Path.Combine(store, "old.log.stored")));
        Assert.False(File.Exists(Path.Combine(store, "writing.log.stored")));
    }

    [Fact]
    public void FailingEndpoint_BacksOffUpToTheMaximumThenOpensTheCircuit()
    {
        WriteLog("WorkSpacesClient.log", "client line");
        var metrics = new RecordingMetrics();
        using var service = new LogUploaderBuilder()
            .WithConfig(Config(DeadEndpoint())).WithLogger(new NullLogger()).WithMetrics(metrics).Build();

        service.Start();
        // Waits for the heartbeat that reports the circuit as open; the pause after it gives any
        // further cycle time to appear.
        metrics.WaitFor(m => m.Heartbeats.Any(h => h.CircuitBreakerOpen));
        // The open circuit holds off further cycles for the cooldown.
        Thread.Sleep(600);

        lock (metrics.Cycles)
        {
            // The interval doubles from 100 to 200 ms, then stays at MaxUploadIntervalMs (300).
            // Failures count 1, 2, 3, and the third reaches CircuitBreakerThreshold and opens the
            // circuit. Exactly three heartbeats shows that no cycle ran during the 60 s cooldown.
            Assert.Equal(
                new[] { (200, 1, false), (300, 2, false), (300, 3, true) },
                metrics.Heartbeats.Select(h => (h.CurrentIntervalMs, h.ConsecutiveFailures, h.CircuitBreakerOpen)));
            // Every cycle attempted the one log and uploaded none of it, counting it under
            // FilesSkippedNoUrl.
            Assert.All(metrics.Cycles, c => Assert.Equal((1, 0, 1), (c.FilesAttempted, c.FilesSucceeded, c.FilesSkippedNoUrl)));
        }
    }

    [Fact]
    public void Start_AnswersDisabledWhenTheCheckerSaysNo_AndAlreadyRunningTheSecondTime()
    {
        using var disabled = new LogUploaderBuilder().WithConfig(Config(_standIn.BaseUrl)).WithLogger(new NullLogger())
            .WithUploadEnabledChecker(new Checker(false)).Build();
        // With the checker returning false, Start reports Disabled and the service does not run.
        Assert.Equal(LogUploaderStartResult.Disabled, disabled.Start());
        Assert.False(disabled.IsRunning);

        using var enabled = new LogUploaderBuilder().WithConfig(Config(_standIn.BaseUrl)).WithLogger(new NullLogger())
            .WithUploadEnabledChecker(new Checker(true)).Build();
        Assert.Equal(LogUploaderStartResult.Started, enabled.Start());
        // A second Start on a running service reports AlreadyRunning instead of starting again.
        Assert.Equal(LogUploaderStartResult.AlreadyRunning, enabled.Start());
        enabled.Stop();
        Assert.False(enabled.IsRunning);
    }
}
