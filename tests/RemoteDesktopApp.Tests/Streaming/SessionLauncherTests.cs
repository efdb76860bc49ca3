using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using DcvWpf;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.Background;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>
/// The session launcher from the program's container (AppBootstrap.ConfigureServices) and the
/// stand-in.
/// </summary>
[Collection(ProgramContainerCollection.Name)]
public sealed class SessionLauncherTests(StandInServer standIn) : IDisposable
{
    private readonly ProgramServices _s = new(standIn);

    /// <summary>
    /// Launch itself reads the main window (WPF, not on this machine), so the test takes the
    /// steps it joins: the redirect's endpoints through ConvertEndpoints and its token through
    /// ResolveAuthToken (private), then the SDK's start.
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

        var launcher = _s.Get<DcvSessionLauncher>();
        var endpoints = launcher.ConvertEndpoints(redirect.ExtendedDCVEndpoints);
        var token = typeof(DcvSessionLauncher).GetMethod("ResolveAuthToken", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(launcher, [redirect, signIn.Authenticated]);

        Assert.Collection(endpoints,
            tcp => Assert.Equal((TransportType.WEBSOCKET, "127.0.0.1", (uint)standIn.TcpPort), (tcp.Transport, tcp.Hostname, tcp.Port)),
            quic => Assert.Equal((TransportType.QUIC, (uint)standIn.UdpPort, (uint)standIn.TcpPort), (quic.Transport, quic.Port, quic.TcpPort)));
        var disconnected = new TaskCompletionSource<DisconnectionReason>();
        var started = await DcvSession.Start(new SessionParameters
        {
            Endpoints = endpoints,
            SessionID = redirect.DcvSessionId,
            AuthenticationToken = (string)token!,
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
        var type = typeof(DcvSessionLauncher).GetNestedType("SettingsPersistenceManager", BindingFlags.NonPublic)!;
        var manager = (IConfigurationPersistenceManager)Activator.CreateInstance(type, configuration, _s.Settings, _s.Logger)!;

        manager.SaveSetting("ScalingMode");
        manager.SaveSetting("FullscreenModePreference");
        manager.SaveSetting("SelectedMonitorDeviceIds");

        ProgramServices.WaitUntil(() => Reload().EnableHighDpi);
        var saved = Reload();
        Assert.Equal(FullscreenMode.FullscreenAllDisplays, saved.FullscreenMode);
        Assert.Equal(["a", "b"], saved.SelectedMonitorDeviceIds);
    }

    private SettingsModel Reload() => new SettingsService(new JsonSettingsSerializer(), _s.Logger, new WeakReferenceMessenger()).Settings;

    public void Dispose() => _s.Dispose();
}
