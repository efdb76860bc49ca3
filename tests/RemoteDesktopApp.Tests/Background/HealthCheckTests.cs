using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

namespace RemoteDesktopApp.Tests.Background;

[Collection(StandInCollection.Name)]
public sealed class HealthCheckTests(StandInServer standIn)
{
    /// <summary>
    /// Stands in for the OS connectivity query (WindowsNetworkStatusProvider needs Windows): no network.
    /// </summary>
    private sealed class NoNetwork : INetworkStatusProvider
    {
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() => NetworkConnectivityLevel.None;
    }

    [Fact]
    public async Task Cycles_RunAtStart_OnceForABurstOfNetworkChanges_AndOnRequest()
    {
        using var services = new BackgroundServices(standIn);
        var completed = new List<HealthCheckCycleResult>();
        var progress = new List<HealthCheckProgressMessage>();
        services.Messenger.Register<List<HealthCheckCycleResult>, HealthCheckCompletedMessage>(completed, (list, m) => { lock (list) list.Add(m.Result); });
        services.Messenger.Register<List<HealthCheckProgressMessage>, HealthCheckProgressMessage>(progress, (list, m) => { lock (list) list.Add(m); });
        // As AppBootstrap registers them, with a short debounce window and a long period.
        var executor = new HealthCheckCycleExecutor(new ServiceFactory(services.Metrics).CreateHealthCheckService(services.Logger),
            new NoNetwork(), services.Endpoints, services.Messenger, services.Metrics, services.Logger);
        var debouncer = new NetworkChangeDebouncer(TimeSpan.FromMilliseconds(300), services.Logger);
        using IHealthCheckOrchestrator orchestrator = new HealthCheckOrchestrator(executor, debouncer, services.Messenger, services.Store,
            services.Logger, TimeSpan.FromHours(1));
        int Count() { lock (completed) return completed.Count; }

        await orchestrator.StartAsync();
        BackgroundServices.WaitUntil(() => Count() == 1);
        for (var i = 0; i < 3; i++)
        {
            debouncer.SimulateNetworkChange();
        }
        BackgroundServices.WaitUntil(() => Count() == 2);
        services.Messenger.Send(new HealthCheckRequestMessage());
        BackgroundServices.WaitUntil(() => Count() == 3);
        Thread.Sleep(500);

        lock (completed)
        {
            Assert.Equal(new[] { TriggerSource.Periodic, TriggerSource.NetworkChange, TriggerSource.OnDemand },
                completed.Select(r => r.Trigger));
            // With no OS network the later checks are not run: only the OS row is reported.
            var result = completed[0];
            Assert.Equal(CheckStatus.Unhealthy, progress[0].Result.Status);
            Assert.All(new[] { result.InternetConnectivity, result.BrokerPing, result.TcpConnectivity, result.UdpConnectivity },
                r => Assert.Equal(CheckStatus.Unavailable, r.Status));
        }
        Assert.All(progress, p => Assert.Equal(HealthCheckName.OsNetwork, p.CheckName));

        var healthMetrics = (await services.ReceivedPointsAsync(standIn, "HealthCheck"))
            .SelectMany(p => p["metrics"]!.AsObject().Select(m => (m.Key, (string?)m.Value)))
            .ToList();
        Assert.Equal(3, healthMetrics.Count(m => m == ("NetworkError", "1")));
        Assert.Equal(3, healthMetrics.Count(m => m == ("Unhealthy", "1")));
    }
}
