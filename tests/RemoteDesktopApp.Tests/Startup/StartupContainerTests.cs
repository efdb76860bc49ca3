/*
 * Builds the program's startup container through ProgramContainer and checks two things. Every
 * registered service type must resolve, except a fixed list that needs WPF.
 * UnhandledExceptionReporter must count terminating and non-terminating exceptions as metrics, but
 * upload a crash report only for the terminating one. Each test instance gets its own container,
 * which Dispose tears down. The collection attribute keeps these tests off parallel threads, since
 * the data folder and messenger are process-wide.
 */
using System.Reflection;
using Amazon.CalmeNix.Metrics;
using Microsoft.Extensions.DependencyInjection;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Tests.Startup;

/// <summary>The container App.OnStartup builds (see ProgramContainer).</summary>
[Collection(ProgramContainerCollection.Name)]
public sealed class StartupContainerTests(StandInServer standIn) : IDisposable
{
    /// <summary>
    /// The services whose construction needs the Windows desktop runtime (WPF), which the tests
    /// don't load.
    /// </summary>
    private static readonly string[] DesktopBound =
    [
        nameof(INavigationWindow), nameof(ViewModelViewMappings), nameof(INavigationService), nameof(IWorkSpacesMainRouter),
        nameof(RegistrationViewModel), nameof(WebViewAuthViewModel), nameof(ConnectionProgressViewModel),
        nameof(PostRegistrationShellViewModel), nameof(DisconnectedViewModel), nameof(MainWindowViewModel),
    ];

    /// <summary>
    /// A new container per test instance, so the services one test resolves are never shared with
    /// another.
    /// </summary>
    private readonly ProgramContainer _program = new(standIn);

    [Fact]
    public void EveryRegisteredServiceThatNeedsNoDesktopRuntimeResolves()
    {
        var desktopBound = new List<Type>();
        // Any exception not traced to the desktop runtime escapes the catch and fails the test.
        // The collected names must then equal DesktopBound exactly, so a service that starts or
        // stops needing WPF also fails it.
        foreach (var type in _program.Services.Select(d => d.ServiceType).Distinct())
        {
            try
            {
                // Each in a scope of its own, so that a transient's disposal runs here too.
                using var scope = _program.Provider.CreateScope();
                // GetServices returns every registration of the type, so a type registered more
                // than once is checked for each implementation.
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
    public async Task AnUnhandledExceptionIsCountedAtTheMetricsServiceAndOnlyACrashReachesTheCrashEndpoint()
    {
        await standIn.ResetAsync();
        var sink = _program.Get<IMetricsSink>();
        var logger = _program.Logger;
        // Built as App.BuildCrashUploader builds it; with no registration the uploader takes the
        // default region, whose fixed crash-report URL (Models/Regions.cs) points here for this test.
        var uploader = new CrashReportUploader(
            _program.Get<IRegistrationStore>(), _program.Get<ISettingsService>(), _program.Get<IDeviceIdentity>(), "unknown", logger);
        // The endpoint is written through the property's backing field by reflection. The finally
        // block puts the fixed URL back, because Regions.DefaultRegion is shared by the whole
        // process.
        var endpoint = typeof(Region).GetField($"<{nameof(Region.CrashReportServiceEndpoint)}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
        var fixedUrl = Regions.DefaultRegion.CrashReportServiceEndpoint;
        endpoint.SetValue(Regions.DefaultRegion, standIn.BaseUrl);
        try
        {
            // Only this terminating report should produce a crash upload, as the Single assertion
            // on CrashReports checks below.
            UnhandledExceptionReporter.Report(sink, logger, uploader, new InvalidOperationException("boom"), isTerminating: true);
            UnhandledExceptionReporter.Report(sink, logger, uploader, new TimeoutException(), isTerminating: false);
        }
        finally
        {
            endpoint.SetValue(Regions.DefaultRegion, fixedUrl);
        }
        sink.Flush();

        // The MetricReport strings of all received requests are joined, so a metric name is found
        // whichever request carried it.
        var sent = string.Concat((await standIn.ReceivedAsync("Metrics")).Select(r => r!["MetricReport"]!.GetValue<string>()));
        Assert.All(["\"Crash\"", "\"UnhandledException\"", "\"UnhandledExceptionNoCrash\""], name => Assert.Contains(name, sent));
        var report = Assert.Single(await standIn.ReceivedAsync("CrashReports"))!;
        Assert.Equal("CrashReport", report["ContentType"]!.GetValue<string>());
        // The report's errorDomain line carries the exception's full type name and ends in a
        // newline.
        Assert.Contains($"errorDomain:{typeof(InvalidOperationException).FullName}\n", report["Report"]!.GetValue<string>());
        Assert.Contains("boom", report["Report"]!.GetValue<string>());
    }

    private static readonly string[] DesktopAssemblies = ["Presentation", "WindowsBase", "System.Xaml"];

    /// <summary>
    /// Walks the exception and its InnerException chain. It is true at the first
    /// PlatformNotSupportedException, such as the one ProgramContainer's INavigationWindow factory
    /// throws, or at a FileNotFoundException whose FileName starts ordinally with Presentation,
    /// WindowsBase or System.Xaml. For example, a missing "PresentationFramework" matches the first
    /// prefix. A null exception or a chain with neither gives false.
    /// </summary>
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

    /// <summary>
    /// Disposes the provider, resets the default messenger, and restores XDG_DATA_HOME and the
    /// temporary data folder.
    /// </summary>
    public void Dispose() => _program.Dispose();
}
