using Amazon.CalmeNix.Metrics;
using Microsoft.Extensions.DependencyInjection;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Tests.Startup;

/// <summary>The container App.OnStartup builds (see ProgramContainer).</summary>
[Collection(ProgramContainerCollection.Name)]
public sealed class StartupContainerTests(StandInServer standIn) : IDisposable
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

    private readonly ProgramContainer _program = new(standIn);

    [Fact]
    public void EveryRegisteredServiceThatNeedsNoDesktopRuntimeResolves()
    {
        var desktopBound = new List<Type>();
        foreach (var type in _program.Services.Select(d => d.ServiceType).Distinct())
        {
            try
            {
                // Each in a scope of its own, so that a transient's disposal runs here too.
                using var scope = _program.Provider.CreateScope();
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
        await standIn.ResetAsync();
        // The crash uploader's endpoint is the region table's fixed crash-report URL
        // (Models/Regions.cs), which nothing points elsewhere, so the upload is recorded here.
        var uploads = new List<string>();
        var sink = _program.Get<IMetricsSink>();
        var logger = _program.Logger;

        UnhandledExceptionReporter.Report(sink, logger, new RecordingUploader(uploads), new InvalidOperationException("boom"), isTerminating: true);
        UnhandledExceptionReporter.Report(sink, logger, new RecordingUploader(uploads), new TimeoutException(), isTerminating: false);
        sink.Flush();

        var sent = string.Concat((await standIn.ReceivedAsync("Metrics")).Select(r => r!["MetricReport"]!.GetValue<string>()));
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

    public void Dispose() => _program.Dispose();
}
