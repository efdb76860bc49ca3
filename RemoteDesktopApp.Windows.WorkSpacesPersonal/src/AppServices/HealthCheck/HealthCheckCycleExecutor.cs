/*
 * Runs one health-check cycle for a registration code and reports each stage to listeners and to
 * metrics. ExecuteAsync resolves a region from the code, then calls RunChecks, which steps through
 * the OS network level, internet reachability and three endpoint checks in order. Each stage stops
 * early and marks the later checks Unavailable when an earlier one fails, so later probes never
 * run against a known-broken network. Progress, start and completion messages go through the
 * messenger. The finished result is then logged and turned into metric counters. Cancellation is
 * rethrown at every stage, while any other exception from a probe becomes an Unhealthy result.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;

internal sealed class HealthCheckCycleExecutor : IHealthCheckCycleExecutor
{
    /// <summary>
    /// Shared by the TCP and UDP probes, which both send it with the same DRP endpoint list.
    /// </summary>
    private const int HealthCheckPort = 4195;

    private readonly HealthCheckService _healthCheckService;
    private readonly INetworkStatusProvider _networkStatusProvider;
    private readonly IEndpointBuilder _endpointBuilder;
    private readonly IMessenger _messenger;
    private readonly IMetricsSink _metricsSink;
    private readonly ILogger _logger;

    public HealthCheckCycleExecutor(
        HealthCheckService healthCheckService,
        INetworkStatusProvider networkStatusProvider,
        IEndpointBuilder endpointBuilder,
        IMessenger messenger,
        IMetricsSink metricsSink,
        ILogger logger)
    {
        _healthCheckService = healthCheckService;
        _networkStatusProvider = networkStatusProvider;
        _endpointBuilder = endpointBuilder;
        _messenger = messenger;
        _metricsSink = metricsSink;
        _logger = logger;
    }

    public async Task<HealthCheckCycleResult> ExecuteAsync(
        TriggerSource trigger,
        string registrationCode,
        CancellationToken cancellationToken)
    {
        // A null region puts the cycle into minimal mode. Only the OS and internet checks can then
        // run, and the internet probe uses its fallback URL.
        var region = RegistrationCodeParser.ResolveRegion(registrationCode);
        var displayRegion = RegistrationCodeParser.DeriveDisplayRegion(registrationCode) ?? string.Empty;

        SendMessage(new HealthCheckStartedMessage(trigger, region is null, displayRegion));
        // If cancellation was requested, the cycle stops here after the start message, and no
        // completion message or metrics follow.
        cancellationToken.ThrowIfCancellationRequested();

        // An OperationCanceledException from RunChecks passes straight out of this method, so only
        // cycles that run to the end are logged, measured and announced as completed.
        var state = await RunChecks(region, displayRegion, cancellationToken).ConfigureAwait(false);

        var result = new HealthCheckCycleResult
        {
            OsNetworkStatus = state.Os,
            InternetConnectivity = state.Internet,
            BrokerPing = state.Broker,
            TcpConnectivity = state.Tcp,
            UdpConnectivity = state.Udp,
            UdpRoundTripTimeMillis = state.UdpRoundTripTimeMillis,
            Trigger = trigger,
            CompletedAt = DateTimeOffset.UtcNow,
            IsMinimalMode = region is null,
        };

        _logger.Info(
            "[HealthCheck] Cycle complete: " +
            "Region={Region} OS={OsLevel} Internet={Internet} " +
            "Broker={Broker} TCP={Tcp} UDP={Udp} RTT={Rtt}ms Minimal={Minimal} Trigger={Trigger}",
            region?.Name ?? "none",
            result.OsNetworkStatus.Level, result.InternetConnectivity.Status,
            result.BrokerPing.Status, result.TcpConnectivity.Status,
            result.UdpConnectivity.Status, result.UdpRoundTripTimeMillis,
            result.IsMinimalMode, result.Trigger);

        EmitMetrics(result);

        SendMessage(new HealthCheckCompletedMessage(result));
        return result;
    }

    /// <summary>
    /// Records one count per failed stage and always records Unhealthy as 0 or 1. Skipped stages
    /// hold Unavailable, not Unhealthy, so they add no error counts by themselves. Any sink
    /// exception is logged and swallowed so a completed cycle still sends its completion message.
    /// </summary>
    private void EmitMetrics(HealthCheckCycleResult result)
    {
        try
        {
            if (result.OsNetworkStatus.IsFailed || result.OsNetworkStatus.Level == NetworkConnectivityLevel.None)
            {
                _metricsSink.Record("HealthCheck", "NetworkError", 1);
            }
            if (result.InternetConnectivity.Status == CheckStatus.Unhealthy)
            {
                _metricsSink.Record("HealthCheck", "InternetError", 1);
            }
            if (result.BrokerPing.Status == CheckStatus.Unhealthy)
            {
                _metricsSink.Record("HealthCheck", "BrokerError", 1);
            }
            if (result.TcpConnectivity.Status == CheckStatus.Unhealthy)
            {
                _metricsSink.Record("HealthCheck", "TcpError", 1);
            }
            if (result.UdpConnectivity.Status == CheckStatus.Unhealthy)
            {
                _metricsSink.Record("HealthCheck", "UdpError", 1);
            }

            // Slow is counted either when UDP failed or when UDP was healthy with a round trip
            // over 150 ms. For example, 151 ms counts, but 150 ms does not. An Unavailable UDP
            // check carries 0 and never counts.
            var isRoundTripTimeHigh = result.UdpConnectivity.Status == CheckStatus.Unhealthy
                || (result.UdpConnectivity.IsHealthy && result.UdpRoundTripTimeMillis > 150);
            if (isRoundTripTimeHigh)
            {
                _metricsSink.Record("HealthCheck", "SsgRtTime", 1);
            }

            // Uses the same conditions as the counters above, so Unhealthy is 1 exactly when at
            // least one counter was recorded in this call.
            var isUnhealthy = result.OsNetworkStatus.IsFailed
                || result.OsNetworkStatus.Level == NetworkConnectivityLevel.None
                || result.InternetConnectivity.Status == CheckStatus.Unhealthy
                || result.BrokerPing.Status == CheckStatus.Unhealthy
                || result.TcpConnectivity.Status == CheckStatus.Unhealthy
                || result.UdpConnectivity.Status == CheckStatus.Unhealthy
                || isRoundTripTimeHigh;
            _metricsSink.Record("HealthCheck", "Unhealthy", isUnhealthy ? 1 : 0);
        }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] Failed to emit metrics: {Error}", ex.Message);
        }
    }

    /// <summary>
    /// Every return path leaves all five results set. The OS result is set at construction, and
    /// each early exit fills the skipped results with Unavailable. That is why the null! defaults
    /// in HealthCheckCycleState are never read.
    /// </summary>
    private async Task<HealthCheckCycleState> RunChecks(
        Region? region,
        string regionName,
        CancellationToken ct)
    {
        var state = new HealthCheckCycleState
        {
            Os = RunOsNetworkStatusCheck(),
        };

        SendProgressMessage(HealthCheckName.OsNetwork, OsToIndividualResult(state.Os), regionName: regionName);
        ct.ThrowIfCancellationRequested();

        // An OS check that threw also lands here, because its result is Level None with IsFailed
        // set.
        if (!state.IsNetworkAvailable)
        {
            state.SetDownstreamUnavailable();
            return state;
        }

        state.Internet = await RunInternetCheckAsync(region, ct).ConfigureAwait(false);
        SendProgressMessage(HealthCheckName.Internet, state.Internet, regionName: regionName);
        ct.ThrowIfCancellationRequested();

        // The endpoint probes need a region to build their endpoints and a healthy internet result
        // to be worth running. Either one failing marks all three Unavailable.
        if (region is null || !state.Internet.IsHealthy)
        {
            state.SetEndpointChecksUnavailable();
            return state;
        }

        await RunEndpointChecksInParallel(region, state, regionName, ct)
            .ConfigureAwait(false);
        ct.ThrowIfCancellationRequested();

        return state;
    }

    /// <summary>
    /// The three probes start before the single await, so they run concurrently and the cycle waits
    /// for the slowest one, not the sum of all three. Progress for these three is sent only after
    /// all have finished, in the order broker, TCP, UDP.
    /// </summary>
    private async Task RunEndpointChecksInParallel(
        Region region,
        HealthCheckCycleState state,
        string regionName,
        CancellationToken ct)
    {
        var drpEndpoints = _endpointBuilder.BuildDrpHealthCheckEndpoints(region);
        var wsBrokerEndpoints = _endpointBuilder.BuildWsBrokerEndpoints(region);

        var brokerTask = RunBrokerPingCheckAsync(wsBrokerEndpoints, ct);
        var tcpTask = RunTcpCheckAsync(drpEndpoints, ct);
        var udpTask = RunUdpCheckAsync(drpEndpoints, ct);

        // WaitAsync lets cancellation end this wait even while a probe is still pending. Without
        // cancellation, the probes each catch their own non-cancellation errors, so WhenAll
        // normally finishes with three results.
        await Task.WhenAll(brokerTask, tcpTask, udpTask).WaitAsync(ct).ConfigureAwait(false);

        // Reading Result here does not block, because WhenAll has already completed every task.
        state.Broker = brokerTask.Result;
        state.Tcp = tcpTask.Result;
        (state.Udp, state.UdpRoundTripTimeMillis) = udpTask.Result;

        SendProgressMessage(HealthCheckName.Broker, state.Broker, regionName: regionName);
        SendProgressMessage(HealthCheckName.Tcp, state.Tcp, regionName: regionName);
        SendProgressMessage(
            HealthCheckName.Udp,
            state.Udp,
            roundTripTimeMillis: state.UdpRoundTripTimeMillis,
            regionName: regionName);
    }

    /// <summary>
    /// Falls back to the fixed URL when there is no region or the region has no indicator endpoint.
    /// The chosen URL serves both as the single IPv4 endpoint and as the indicator URL.
    /// </summary>
    private async Task<IndividualCheckResult> RunInternetCheckAsync(Region? region, CancellationToken ct)
    {
        var url = region?.InternetIndicatorEndpoint ?? "https://connectivity.example/";
        try
        {
            var request = new HealthCheckInternetRequest
            {
                ClientVersion = BrokerEndpointResolver.GetProductVersion<HealthCheckCycleExecutor>(),
                EndpointUrls =
                [
                    new GenericEndpoint(url, EndpointType.LEGACY_IPV4),
                ],
                InternetIndicatorUrl = url,
                TimeoutMillis = 5000,
            };
            return MapResult(await _healthCheckService.CheckInternetConnectivity(request).WaitAsync(ct).ConfigureAwait(false));
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] Internet check failed: {Error}", ex.Message);
            // Exceptions carry no error code, so the code is null and only the message is kept.
            return IndividualCheckResult.Unhealthy(null, ex.Message);
        }
    }

    private async Task<IndividualCheckResult> RunBrokerPingCheckAsync(
        List<GenericEndpoint> endpoints,
        CancellationToken ct)
    {
        try
        {
            var request = new HealthCheckBrokerPingRequest
            {
                ClientVersion = BrokerEndpointResolver.GetProductVersion<HealthCheckCycleExecutor>(),
                EndpointUrls = endpoints,
                TimeoutMillis = 5000,
            };
            return MapResult(await _healthCheckService.PingBroker(request).WaitAsync(ct).ConfigureAwait(false));
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] Broker ping failed: {Error}", ex.Message);
            return IndividualCheckResult.Unhealthy(null, ex.Message);
        }
    }

    private async Task<IndividualCheckResult> RunTcpCheckAsync(
        List<GenericEndpoint> endpoints,
        CancellationToken ct)
    {
        try
        {
            var request = new HealthCheckTcpRequest
            {
                Endpoints = endpoints,
                Port = HealthCheckPort,
                TimeoutMillis = 5000,
            };
            return MapResult(await _healthCheckService.CheckTcpConnectivity(request).WaitAsync(ct).ConfigureAwait(false));
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] TCP check failed: {Error}", ex.Message);
            return IndividualCheckResult.Unhealthy(null, ex.Message);
        }
    }

    /// <summary>
    /// The round-trip time is returned beside the mapped result because IndividualCheckResult has
    /// no field for it.
    /// </summary>
    private async Task<(IndividualCheckResult Result, int RoundTripTimeMillis)> RunUdpCheckAsync(
        List<GenericEndpoint> endpoints,
        CancellationToken ct)
    {
        try
        {
            var request = new HealthCheckUdpRequest
            {
                Endpoints = endpoints,
                Port = HealthCheckPort,
                TimeoutMillis = 5000,
            };
            var udpResult = await _healthCheckService.CheckUdpConnectivity(request).WaitAsync(ct).ConfigureAwait(false);
            var result = MapResult(udpResult);
            // A time from a failed probe is replaced by 0. This keeps EmitMetrics from judging
            // latency on an unhealthy reply.
            var rtt = result.IsHealthy ? udpResult.RoundTripTimeMillis : 0;
            return (result, rtt);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] UDP check failed: {Error}", ex.Message);
            return (IndividualCheckResult.Unhealthy(null, ex.Message), 0);
        }
    }

    /// <summary>
    /// Runs synchronously and never throws. A provider exception becomes Level None with IsFailed
    /// set, so RunChecks treats it like having no network.
    /// </summary>
    private OsNetworkStatusResult RunOsNetworkStatusCheck()
    {
        try
        {
            var level = _networkStatusProvider.GetNetworkConnectivityLevel();
            return new OsNetworkStatusResult { Level = level, IsFailed = false };
        }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] OS network status check failed: {Error}", ex.Message);
            return new OsNetworkStatusResult { Level = NetworkConnectivityLevel.None, IsFailed = true, ErrorMessage = ex.Message };
        }
    }

    /// <summary>
    /// Converts a service response into the app's result. An unhealthy response keeps its error
    /// code as a string, or null when the response has none.
    /// </summary>
    private static IndividualCheckResult MapResult(EUCRemoteDesktopLib.Models.Responses.HealthCheckResult result)
    {
        if (!result.IsHealthy)
        {
            return IndividualCheckResult.Unhealthy(
                result.ErrorCode?.ToString(),
                result.ErrorMessage);
        }

        return IndividualCheckResult.Healthy();
    }

    private static IndividualCheckResult OsToIndividualResult(OsNetworkStatusResult os)
    {
        // Follows the same rule as IsNetworkAvailable. A plain None level without an exception
        // yields Unhealthy with a null message.
        if (os.IsFailed || os.Level == NetworkConnectivityLevel.None)
        {
            return IndividualCheckResult.Unhealthy(null, os.ErrorMessage);
        }

        return IndividualCheckResult.Healthy();
    }

    private void SendProgressMessage(
        HealthCheckName checkName,
        IndividualCheckResult result,
        int? roundTripTimeMillis = null,
        string? regionName = null)
    {
        SendMessage(new HealthCheckProgressMessage(checkName, result, roundTripTimeMillis, regionName));
    }

    /// <summary>
    /// Messenger exceptions, including those thrown by recipients, are logged by message type and
    /// dropped. A failing listener therefore cannot abort the cycle or lose its result.
    /// </summary>
    private void SendMessage<T>(T message) where T : class
    {
        try
        {
            _messenger.Send(message);
        }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] Failed to send {Type}: {Error}", typeof(T).Name, ex.Message);
        }
    }

    /// <summary>
    /// Mutable holder that RunChecks fills stage by stage. ExecuteAsync copies it into the public
    /// result.
    /// </summary>
    private sealed class HealthCheckCycleState
    {
        public OsNetworkStatusResult Os { get; set; } = null!;
        public IndividualCheckResult Internet { get; set; } = null!;
        public IndividualCheckResult Broker { get; set; } = null!;
        public IndividualCheckResult Tcp { get; set; } = null!;
        public IndividualCheckResult Udp { get; set; } = null!;
        /// <summary>
        /// Stays 0 whenever UDP was skipped, failed, or threw.
        /// </summary>
        public int UdpRoundTripTimeMillis { get; set; }

        public bool IsNetworkAvailable =>
            !Os.IsFailed && Os.Level != NetworkConnectivityLevel.None;

        /// <summary>
        /// Used when the OS reports no usable network. It also marks the internet check
        /// Unavailable, so the three endpoint checks are not the only ones skipped.
        /// </summary>
        public void SetDownstreamUnavailable()
        {
            Internet = IndividualCheckResult.Unavailable();
            SetEndpointChecksUnavailable();
        }

        public void SetEndpointChecksUnavailable()
        {
            Broker = IndividualCheckResult.Unavailable();
            Tcp = IndividualCheckResult.Unavailable();
            Udp = IndividualCheckResult.Unavailable();
        }
    }
}
