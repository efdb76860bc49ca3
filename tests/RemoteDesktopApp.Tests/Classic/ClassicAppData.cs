using System.Runtime.InteropServices;
using WorkSpacesClient.Windows.Infrastructure;

namespace RemoteDesktopApp.Tests.Classic;

/// <summary>
/// Points LocalApplicationData (XDG_DATA_HOME on Linux) at a fresh temp folder for one test.
/// The variable is process-wide, so these tests run in one collection apart from the others.
/// </summary>
[Collection(nameof(ClassicAppData))]
public abstract class ClassicAppData : IDisposable
{
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    protected readonly string LocalAppData = Directory.CreateTempSubdirectory("classic").FullName;

    protected ClassicAppData() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", LocalAppData);

    protected void WritePreference(string json)
    {
        var dir = Path.Combine(LocalAppData, "Amazon Web Services", "Amazon WorkSpaces");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "LauncherPreference.json"), json);
    }

    public void Dispose()
    {
        // A hand-off posts its metrics on a thread of its own and logs once done; wait for that
        // line, so that the thread writes nothing after this test.
        var routerLog = Path.Combine(LocalAppData, "Amazon Web Services", "Amazon WorkSpaces", "Logs", LauncherHandoff.RoutingLogFileName);
        for (var i = 0; i < 100 && File.Exists(routerLog) && !File.ReadAllText(routerLog).Contains("Routing metrics:"); i++)
            Thread.Sleep(100);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previous);
        Directory.Delete(LocalAppData, recursive: true);
    }
}

[CollectionDefinition(nameof(ClassicAppData), DisableParallelization = true)]
public sealed class ClassicAppDataCollection { }

/// <summary>
/// On Windows these tests would write into the user's real LocalApplicationData, so they run only
/// where XDG_DATA_HOME moves it.
/// </summary>
public sealed class UnixFactAttribute : FactAttribute
{
    public UnixFactAttribute() { if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) Skip = "needs XDG_DATA_HOME"; }
}

public sealed class UnixTheoryAttribute : TheoryAttribute
{
    public UnixTheoryAttribute() { if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) Skip = "needs XDG_DATA_HOME"; }
}
