using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using Microsoft.Extensions.DependencyInjection;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;
using RemoteDesktopApp.Windows.WorkSpacesPersonal;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Tests.Startup;

[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class StartupContainerCollection
{
    public const string Name = "StartupContainer";
}

/// <summary>
/// The container App.OnStartup builds: AppBootstrap.ConfigureServices plus its two registrations
/// (the main window, a WPF window that can't be made here, and the parsed command line), over a
/// fresh LocalApplicationData (XDG_DATA_HOME, process-wide, hence the collection of its own), with
/// the services' endpoints at the stand-in.
/// </summary>
[Collection(StartupContainerCollection.Name)]
public sealed class StartupContainerTests : IClassFixture<StandInServer>, IDisposable
{
    /// <summary>
    /// The services whose construction needs the Windows desktop runtime (WPF, or the performance
    /// counters of the process metrics), which the tests don't load.
    /// </summary>
    private static readonly string[] DesktopBound =
    [
        nameof(INavigationWindow), nameof(ViewModelViewMappings), nameof(INavigationService), nameof(IWorkSpacesMainRouter),
        nameof(RegistrationViewModel), nameof(WebViewAuthViewModel), nameof(ConnectionProgressViewModel),
        nameof(PostRegistrationShellViewModel), nameof(DisconnectedViewModel), nameof(MainWindowViewModel), nameof(IProcessMetrics),
        nameof(DcvSessionLauncher),
    ];

    private readonly string? _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string _dataHome = Directory.CreateTempSubdirectory("startup-").FullName;
    private readonly StandInServer _standIn;
    private readonly ServiceCollection _services = new();
    private readonly ServiceProvider _provider;

    public StartupContainerTests(StandInServer standIn)
    {
        _standIn = standIn;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        var localAppData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Amazon Web Services", "Amazon WorkSpaces");
        TelemetryHelper.Initialize(localAppData, "test");

        _services.AddSingleton<INavigationWindow>(_ => throw new PlatformNotSupportedException("MainWindow is a WPF window"));
        _services.AddSingleton(CommandLineParser.Parse(["--launched-by=launcher"]));
        AppBootstrap.ConfigureServices(_services, localAppData);
        _services.AddSingleton<IEndpointBuilder>(new StandInEndpoints(standIn));
        _provider = _services.BuildServiceProvider();
    }

    [Fact]
    public void EveryRegisteredServiceThatNeedsNoDesktopRuntimeResolves()
    {
        var desktopBound = new List<Type>();
        foreach (var type in _services.Select(d => d.ServiceType).Distinct())
        {
            try
            {
                // Each in a scope of its own, so that a transient's disposal runs here too.
                using var scope = _provider.CreateScope();
                Assert.All(scope.ServiceProvider.GetServices(type), Assert.NotNull);
            }
            catch (Exception ex) when (NeedsDesktopRuntime(ex))
            {
                desktopBound.Add(type);
            }
        }
        Assert.Equal(DesktopBound.Order(), desktopBound.Select(t => t.Name).Order());
    }

    [Fact]
    public async Task AnUnhandledExceptionIsCountedAtTheMetricsServiceAndOnlyACrashGoesToTheUploader()
    {
        await _standIn.ResetAsync();
        // The crash uploader's endpoint is the region table's fixed crash-report URL
        // (Models/Regions.cs), which nothing points elsewhere, so the upload is recorded here.
        var uploads = new List<string>();
        var sink = _provider.GetRequiredService<IMetricsSink>();
        var logger = _provider.GetRequiredService<ILogger>();

        UnhandledExceptionReporter.Report(sink, logger, new RecordingUploader(uploads), new InvalidOperationException("boom"), isTerminating: true);
        UnhandledExceptionReporter.Report(sink, logger, new RecordingUploader(uploads), new TimeoutException(), isTerminating: false);
        sink.Flush();

        var sent = string.Concat((await _standIn.ReceivedAsync("Metrics")).Select(r => r!["MetricReport"]!.GetValue<string>()));
        Assert.All(["\"Crash\"", "\"UnhandledException\"", "\"UnhandledExceptionNoCrash\""], name => Assert.Contains(name, sent));
        Assert.Equal([typeof(InvalidOperationException).FullName], uploads);
    }

    private static readonly string[] DesktopAssemblies = ["Presentation", "WindowsBase", "System.Xaml", "System.Diagnostics.PerformanceCounter"];

    private static bool NeedsDesktopRuntime(Exception? ex)
    {
        for (; ex is not null; ex = ex.InnerException)
        {
            if (ex is PlatformNotSupportedException
                || (ex is FileNotFoundException f && DesktopAssemblies.Any(a => f.FileName?.StartsWith(a, StringComparison.Ordinal) == true)))
            {
                return true;
            }
        }
        return false;
    }

    private sealed class RecordingUploader(List<string> domains) : ICrashReportUploader
    {
        public void Upload(Exception exception, string errorDomain) => domains.Add(errorDomain);
    }

    public void Dispose()
    {
        _provider.Dispose();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
        Directory.Delete(_dataHome, recursive: true);
    }
}
