/*
 * Exercises the logging library three ways: a named logger writes its filled templates into .log
 * files in a temp directory, a null logger runs while the native library cannot be found, and a
 * native failure surfaces as InternalException. Each test instance owns its own temp directory,
 * which Dispose deletes. Each logger gets a fresh Guid name so names do not collide between tests.
 */
using System.Reflection;
using System.Runtime.Loader;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Generated;

namespace RemoteDesktopApp.Tests.Telemetry;

public sealed class TelemetryTests : IDisposable
{
    /// <summary>
    /// Made once per test, since xUnit builds a new class instance for each test; the prefix only
    /// marks the folder name.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("telemetry-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private static LoggerContext Context(string logDirectory) => new(
        logDirectory, "", LogLevel.Info, 1_024_000L,
        new List<EnrichmentProperty> { new("Version", "1.0") }, 240, enableConsoleOutput: false);

    /// <summary>
    /// Joins the text of every .log file in the directory, so the assertions hold whatever file
    /// name the logger picks.
    /// </summary>
    private string LogText() => string.Concat(Directory.GetFiles(_dir, "*.log").Select(File.ReadAllText));

    [Fact]
    public void Logger_FillsTheTemplate_InTheDirectoryItAsksFor()
    {
        var logger = LogManager.GetOrCreate("test-" + Guid.NewGuid(), Context(_dir));

        logger.Info("[Workflow] step {StepName} took {ElapsedMs} ms", "SignIn", 42);
        // Positional placeholders are filled as well: {0} and {1} take 2 and 3 in order.
        logger.Info("attempt {0} of {1}", 2, 3);

        var text = LogText();
        Assert.Contains("[Workflow] step SignIn took 42 ms", text);
        Assert.Contains("attempt 2 of 3", text);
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
            // Loading the library assembly again into the isolated context routes its native
            // lookups through LoadUnmanagedDll instead of the default context.
            var assembly = context.LoadFromAssemblyPath(typeof(LogManager).Assembly.Location);
            var logManager = assembly.GetType("Amazon.CalmeNix.LogManager")!;
            var logger = logManager.GetMethod("GetNullLogger")!.Invoke(null, null)!;
            logger.GetType().GetMethod("Error")!.Invoke(logger, new object[] { "failed {Reason}", new object?[] { "x" } });

            // The same context cannot reach the native logger factory.
            var get = logManager.GetMethod("Get")!;
            // Reflection wraps what the call throws, for example in TargetInvocationException, so
            // the next line walks InnerException until it reaches DllNotFoundException or runs
            // out.
            Exception? failure = Assert.ThrowsAny<Exception>(() => get.Invoke(null, new object[] { "any" }));
            while (failure is not null and not DllNotFoundException) failure = failure.InnerException;
            Assert.NotNull(failure);
        }
        finally
        {
            // Unloading in finally releases the collectible context even when an assertion fails.
            context.Unload();
        }
    }

    [Fact]
    public void NativeFailure_RaisesInternalException()
    {
        // A plain file where a folder is expected makes the path file/logs impossible to create,
        // and the test expects that to come back as InternalException.
        var file = Path.Combine(_dir, "not-a-folder");
        File.WriteAllText(file, "");

        Assert.Throws<InternalException>(() =>
            LogManager.GetOrCreate("test-" + Guid.NewGuid(), Context(Path.Combine(file, "logs"))));
    }
}
