using CommunityToolkit.Mvvm.Messaging;
using DcvWpf;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.Background;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>
/// The session launcher, built as AppBootstrap registers it (but for the process metrics), over the
/// background services' temp app-data folder and the stand-in.
/// </summary>
[Collection(StandInCollection.Name)]
public sealed class SessionLauncherTests(StandInServer standIn) : IDisposable
{
    private readonly BackgroundServices _s = new(standIn);

    private DcvSessionLauncher NewLauncher()
    {
        var serviceFactory = new ServiceFactory(_s.Metrics);
        var history = new SessionHistoryStore(_s.Logger, _s.AppData, 5);
        var aperture = new ApertureClient(_s.Logger, ApertureEndpointConfig.Prod);
        return new DcvSessionLauncher(
            _s.Logger, _s.Logger, [], _s.Metrics, _s.Settings,
            (ctx, regCode, regionKey) => new WorkSpacesHeartbeatComponent(
                serviceFactory, _s.Endpoints, ctx, regCode, _s.Logger, regionKey, _s.Metrics, _s.Settings),
            serviceFactory.CreateWorkspaceSelfService(_s.Logger, _s.Device, history),
            _s.Endpoints, serviceFactory, LocalizationManager.Instance, _s.Device, aperture,
            new ApertureFeedbackService(_s.Logger, aperture), _s.Store,
            new OnDemandUploadOrchestrator(() => null, new LogUploaderLoggerBridge(_s.Logger), _s.Metrics),
            _s.Paths, new NoProcessMetrics());
    }

    /// <summary>
    /// Launch itself reads the main window (WPF, not on this machine), so the test takes the
    /// steps it joins: the redirect's endpoints through ConvertEndpoints, then the SDK's start.
    /// </summary>
    [Fact]
    public async Task ARedirectsEndpointsBecomeTheSessionEndpointsAndTheSessionStarts()
    {
        await standIn.ResetAsync();
        var signIn = await StandInSignIn.SignInAsync(standIn);
        var success = signIn.Authenticated.SuccessDetails;
        var allocated = await new ServiceFactory().CreateUserSessionService().PrepareSession(new AllocateResourceRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = StandInSignIn.Endpoints(standIn),
            ResourceId = "ws-alice02", ResourceType = "WORKSPACE", Protocol = Protocols.Highlander, Timezone = "UTC",
            SessionId = success.SessionContext.SessionId, AuthToken = success.Value, Expiry = $"{success.ExpirationTimestamp}",
            DeviceUUID = "device-1", SessionContext = success.SessionContext,
        });
        var redirect = Assert.IsType<DcvAllocatedResourceResponse>(allocated.Response);

        var endpoints = NewLauncher().ConvertEndpoints(redirect.ExtendedDCVEndpoints);

        Assert.Collection(endpoints,
            tcp => Assert.Equal((TransportType.WEBSOCKET, "127.0.0.1", (uint)standIn.TcpPort), (tcp.Transport, tcp.Hostname, tcp.Port)),
            quic => Assert.Equal((TransportType.QUIC, (uint)standIn.UdpPort, (uint)standIn.TcpPort), (quic.Transport, quic.Port, quic.TcpPort)));
        var disconnected = new TaskCompletionSource<DisconnectionReason>();
        var started = await DcvSession.Start(new SessionParameters
        {
            Endpoints = endpoints,
            SessionID = redirect.DcvSessionId,
            AuthenticationToken = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(redirect.AuthBlob)),
            DisconnectedCallback = (reason, _) => disconnected.TrySetResult(reason),
        }, CancellationToken.None);
        Assert.Equal(ConnectionFailureReason.None, started.ConnectionFailureReason);

        // The stream stays open until the client ends it, as the launcher's Stop does through the handle: a user disconnect.
        started.Handle!.Stop();
        var reason = await disconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(DisconnectReasonCategory.UserInitiated, DisconnectReasonMapper.FromReason(reason.ToString()));
    }

    /// <summary>
    /// The SDK tells the launcher's persistence manager (a private class Launch hands to the SDK)
    /// which setting changed; Launch needs WPF, so the test makes the manager by reflection.
    /// </summary>
    [Fact]
    public void TheSettingsTheSdkPersistsLandInTheSettingsFile()
    {
        var configuration = new SessionConfiguration { ScalingMode = "noscaling", FullscreenModePreference = "fullscreen-all", SelectedMonitorDeviceIds = "a;;b;" };
        var type = typeof(DcvSessionLauncher).GetNestedType("SettingsPersistenceManager", System.Reflection.BindingFlags.NonPublic)!;
        var manager = (IConfigurationPersistenceManager)Activator.CreateInstance(type, configuration, _s.Settings, _s.Logger)!;

        manager.SaveSetting("ScalingMode");
        manager.SaveSetting("FullscreenModePreference");
        manager.SaveSetting("SelectedMonitorDeviceIds");

        BackgroundServices.WaitUntil(() => Reload().EnableHighDpi);
        var saved = Reload();
        Assert.Equal(FullscreenMode.FullscreenAllDisplays, saved.FullscreenMode);
        Assert.Equal(["a", "b"], saved.SelectedMonitorDeviceIds);
    }

    private SettingsModel Reload() =>
        new SettingsService(new JsonSettingsSerializer(), _s.Logger, new WeakReferenceMessenger(), Path.Combine(_s.AppData, "UserSettings.json")).Settings;

    public void Dispose() => _s.Dispose();

    /// <summary>ProcessMetrics reads Windows performance counters, which this machine lacks.</summary>
    private sealed class NoProcessMetrics : IProcessMetrics
    {
        public float CpuPercent => 0;
        public float MemoryMb => 0;
        public float IdleCpuPercent => 0;
        public void Dispose() { }
    }
}
