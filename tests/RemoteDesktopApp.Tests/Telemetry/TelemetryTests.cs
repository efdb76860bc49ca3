using System.Reflection;
using System.Runtime.Loader;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Generated;

namespace RemoteDesktopApp.Tests.Telemetry;

public sealed class TelemetryTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("telemetry-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private static LoggerContext Context(string logDirectory) => new(
        logDirectory, "", LogLevel.Info, 1_024_000L,
        new List<EnrichmentProperty> { new("Version", "1.0") }, 240, enableConsoleOutput: false);

    private string LogText() => string.Concat(Directory.GetFiles(_dir, "*.log").Select(File.ReadAllText));

    [Fact]
    public void Logger_WritesFilledLines_AndDropsLinesBelowItsLevel()
    {
        var logger = LogManager.GetOrCreate("test-" + Guid.NewGuid(), Context(_dir));

        logger.Info("[Workflow] step {StepName} took {ElapsedMs} ms", "SignIn", 42);
        logger.Info("attempt {0} of {1}", 2, 3);
        logger.ChangeLevel(LogLevel.Warning);
        logger.Info("not written");
        logger.Warning("still written");

        var text = LogText();
        Assert.Contains(" Info [Workflow] step SignIn took 42 ms", text);
        Assert.Contains(" Info attempt 2 of 3", text);
        Assert.DoesNotContain("not written", text);
        Assert.Contains(" Warning still written", text);
    }

    /// <summary>Stands the native library down: every lookup of it fails.</summary>
    private sealed class NoNativeLibraryContext() : AssemblyLoadContext(isCollectible: true)
    {
        protected override IntPtr LoadUnmanagedDll(string unmanagedDllName) =>
            throw new DllNotFoundException(unmanagedDllName);
    }

    [Fact]
    public void NullLogger_WorksWithoutTheNativeLibrary()
    {
        var context = new NoNativeLibraryContext();
        try
        {
            var assembly = context.LoadFromAssemblyPath(typeof(LogManager).Assembly.Location);
            var logManager = assembly.GetType("Amazon.CalmeNix.LogManager")!;
            var logger = logManager.GetMethod("GetNullLogger")!.Invoke(null, null)!;
            logger.GetType().GetMethod("Error")!.Invoke(logger, new object[] { "failed {Reason}", new object?[] { "x" } });

            // The same context cannot reach the native logger factory.
            var get = logManager.GetMethod("Get")!;
            Exception? failure = Assert.ThrowsAny<Exception>(() => get.Invoke(null, new object[] { "any" }));
            while (failure is not null and not DllNotFoundException) failure = failure.InnerException;
            Assert.NotNull(failure);
        }
        finally
        {
            context.Unload();
        }
    }

    [Fact]
    public void MetricsRecorder_EmitsCounterAndTimerToItsOutput()
    {
        var manager = PeldatraCalmeNixMethods.MetricsManagerInstance();
        var recorder = manager.GetOrCreate("test-" + Guid.NewGuid(), new MetricsRecorderContext(
            _dir, "WorkSpacesPersonal", "client-", 60, 100, "device", "user", "launch", null,
            new ClientInfo("Windows", "1.0", "Windows", "10.0")));

        recorder.EmitCounter("Launches", 3, new Dictionary<string, string> { ["Source"] = "Test" });
        using (var timer = recorder.StartTimer("Connect"))
        {
            timer.AddDimension("Protocol", "DCV");
            timer.SetOutcome(MetricOutcome.Success);
            timer.StopAndEmit();
        }
        recorder.Flush();

        var lines = LogText().Split('\n');
        Assert.Contains(lines, l => l.Contains(" Counter Launches 3 Count Source=Test"));
        Assert.Contains(lines, l => l.Contains(" Timer Connect ") && l.Contains("ms Success Protocol=DCV"));
    }

    [Fact]
    public void NativeFailure_RaisesInternalExceptionWithItsMessage()
    {
        var file = Path.Combine(_dir, "not-a-folder");
        File.WriteAllText(file, "");

        var ex = Assert.Throws<InternalException>(() =>
            LogManager.GetOrCreate("test-" + Guid.NewGuid(), Context(Path.Combine(file, "logs"))));
        Assert.Contains("cannot create log directory", ex.Message);
    }
}
