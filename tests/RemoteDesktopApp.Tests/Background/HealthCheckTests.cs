using System.Net;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Tests.Workflow;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

namespace RemoteDesktopApp.Tests.Background;

[Collection(ProgramContainerCollection.Name)]
public sealed class HealthCheckTests(StandInServer standIn)
{
    /// <summary>
    /// Stands in for the OS connectivity query (WindowsNetworkStatusProvider needs Windows).
    /// </summary>
    private sealed class OsNetwork(NetworkConnectivityLevel level) : INetworkStatusProvider
    {
        /// <summary>
        /// Returns the level fixed at construction on every call.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() => level;
    }

    [Fact]
    public async Task Cycles_RunAtStart_OnceForABurstOfNetworkChanges_AndOnRequest()
    {
        using var services = new ProgramServices(standIn);
        var completed = new List<HealthCheckCycleResult>();
        var progress = new List<HealthCheckProgressMessage>();
        // Results arrive from background cycles, so the results list is locked when added to and
        // when counted or checked.
        services.Messenger.Register<List<HealthCheckCycleResult>, HealthCheckCompletedMessage>(completed, (list, m) => { lock (list) list.Add(m.Result); });
        services.Messenger.Register<List<HealthCheckProgressMessage>, HealthCheckProgressMessage>(progress, (list, m) => { lock (list) list.Add(m); });
        // As AppBootstrap registers them, with a short debounce window and a long period.
        var executor = new HealthCheckCycleExecutor(services.Get<HealthCheckService>(),
            new OsNetwork(NetworkConnectivityLevel.None), services.Endpoints, services.Messenger, services.Metrics, services.Logger);
        // The 300 ms window keeps the test short, and the one-hour period keeps a second periodic
        // cycle from firing, so the only Periodic result is the one run at start.
        var debouncer = new NetworkChangeDebouncer(TimeSpan.FromMilliseconds(300), services.Logger);
        using IHealthCheckOrchestrator orchestrator = new HealthCheckOrchestrator(executor, debouncer, services.Messenger, services.Store,
            services.Logger, TimeSpan.FromHours(1));
        int Count() { lock (completed) return completed.Count; }

        await orchestrator.StartAsync();
        ProgramServices.WaitUntil(() => Count() == 1);
        // Three changes in quick succession fall into one debounce window and must yield one
        // cycle: the count goes from 1 to 2, not to 4.
        for (var i = 0; i < 3; i++)
        {
            debouncer.SimulateNetworkChange();
        }
        ProgramServices.WaitUntil(() => Count() == 2);
        services.Messenger.Send(new HealthCheckRequestMessage());
        ProgramServices.WaitUntil(() => Count() == 3);
        // Waits past the debounce window so any extra cycle would already be in the list when it
        // is checked.
        Thread.Sleep(500);

        lock (completed)
        {
            Assert.Equal(new[] { TriggerSource.Periodic, TriggerSource.NetworkChange, TriggerSource.OnDemand },
                completed.Select(r => r.Trigger));
            // With no OS network the later checks are not run: only the OS row is reported.
            var result = completed[0];
            // The first progress message is the OS network row, unhealthy because the fake reports
            // no connectivity.
            Assert.Equal(CheckStatus.Unhealthy, progress[0].Result.Status);
            Assert.All(new[] { result.InternetConnectivity, result.BrokerPing, result.TcpConnectivity, result.UdpConnectivity },
                r => Assert.Equal(CheckStatus.Unavailable, r.Status));
        }
        Assert.All(progress, p => Assert.Equal(HealthCheckName.OsNetwork, p.CheckName));

        var healthMetrics = (await services.ReceivedPointsAsync(standIn, "HealthCheck"))
            .SelectMany(p => p["metrics"]!.AsObject().Select(m => (m.Key, (string?)m.Value)))
            .ToList();
        // Three cycles, each expected to record NetworkError and Unhealthy once; only points
        // carrying this instance's SessionId are counted.
        Assert.Equal(3, healthMetrics.Count(m => m == ("NetworkError", "1")));
        Assert.Equal(3, healthMetrics.Count(m => m == ("Unhealthy", "1")));
    }

    [Fact]
    public async Task Cycle_ReportsEachRowHealthy_AndBrokerTcpUdpUnhealthyWhenTheirPortsClose()
    {
        using var services = new ProgramServices(standIn);
        // The TCP and UDP checks probe the executor's fixed port 4195 on the health-check endpoints' host.
        var health = new StandInServer(4195, 4195);
        var executor = new HealthCheckCycleExecutor(services.Get<HealthCheckService>(),
            new OsNetwork(NetworkConnectivityLevel.InternetAccess), new StandInEndpoints(health), services.Messenger,
            services.Metrics, services.Logger);
        // The internet check goes through the system proxy to the region's indicator; wsdca's is plain
        // http, so the stand-in as the system proxy answers it.
        var systemProxy = HttpClient.DefaultProxy;
        // DefaultProxy is process-wide, so it is restored in finally; BypassOnLocal lets calls to
        // loopback addresses skip the proxy.
        HttpClient.DefaultProxy = new WebProxy(standIn.BaseUrl, BypassOnLocal: true);
        try
        {
            var open = await executor.ExecuteAsync(TriggerSource.OnDemand, "wsdca+ABC", CancellationToken.None);
            health.Dispose();
            var closed = await executor.ExecuteAsync(TriggerSource.OnDemand, "wsdca+ABC", CancellationToken.None);

            Assert.All(new[] { open.InternetConnectivity, open.BrokerPing, open.TcpConnectivity, open.UdpConnectivity },
                r => Assert.Equal(CheckStatus.Healthy, r.Status));
            Assert.Equal(CheckStatus.Healthy, closed.InternetConnectivity.Status);
            Assert.All(new[] { closed.BrokerPing, closed.TcpConnectivity, closed.UdpConnectivity },
                r => Assert.Equal(CheckStatus.Unhealthy, r.Status));
        }
        finally
        {
            HttpClient.DefaultProxy = systemProxy;
            // Disposed again so the ports are closed even if a call or assertion failed before the
            // first disposal.
            health.Dispose();
        }
    }
}
