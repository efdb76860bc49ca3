using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;
using RemoteDesktopApp.Windows.WorkSpacesPersonal;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Tests.Startup;

/// <summary>Its LocalApplicationData (XDG_DATA_HOME) and messenger are process-wide: these tests run alone.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ProgramContainerCollection : ICollectionFixture<StandInServer>
{
    public const string Name = "ProgramContainer";
}

/// <summary>
/// The container App.OnStartup builds: AppBootstrap.ConfigureServices plus its two registrations
/// (the main window, a WPF window that can't be made here, and the parsed command line), over a
/// fresh LocalApplicationData, with only the region endpoints (IEndpointBuilder) and the feedback
/// endpoints at the stand-in; a test may pass the data folder and registrations of its own.
/// </summary>
internal sealed class ProgramContainer : IDisposable
{
    private readonly string? _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private readonly string _dataHome;
    private readonly bool _ownsDataHome;

    private sealed class StandInFeedbackEndpoints(string baseUrl) : IApertureEndpointConfig
    {
        public ApertureEndpointMode Mode => ApertureEndpointMode.Beta;
        public string IngestionUrl => baseUrl + "/form";
        public string RenderingUrl => baseUrl + "/form/template";
    }

    public ProgramContainer(StandInServer standIn, string? dataHome = null, Action<IServiceCollection>? configure = null)
    {
        _ownsDataHome = dataHome is null;
        _dataHome = dataHome ?? Directory.CreateTempSubdirectory("program-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        AppData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Amazon Web Services", "Amazon WorkSpaces");
        TelemetryHelper.Initialize(AppData, "test");

        Services.AddSingleton<INavigationWindow>(_ => throw new PlatformNotSupportedException("MainWindow is a WPF window"));
        Services.AddSingleton(CommandLineParser.Parse(["--launched-by=launcher"]));
        AppBootstrap.ConfigureServices(Services, AppData);
        Endpoints = new StandInEndpoints(standIn);
        Services.AddSingleton<IEndpointBuilder>(Endpoints);
        Services.AddSingleton<IApertureEndpointConfig>(new StandInFeedbackEndpoints(standIn.BaseUrl));
        configure?.Invoke(Services);
        Provider = Services.BuildServiceProvider();
    }

    public string AppData { get; }
    public StandInEndpoints Endpoints { get; }
    public ServiceCollection Services { get; } = new();
    public ServiceProvider Provider { get; }
    public ILogger Logger => Get<ILogger>();
    public T Get<T>() where T : notnull => Provider.GetRequiredService<T>();

    public void Dispose()
    {
        Provider.Dispose();
        WeakReferenceMessenger.Default.Reset();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
        if (_ownsDataHome)
        {
            Directory.Delete(_dataHome, recursive: true);
        }
    }
}
