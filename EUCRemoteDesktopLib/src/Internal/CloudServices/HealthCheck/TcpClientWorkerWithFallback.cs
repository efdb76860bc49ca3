/*
 * Tries endpoints one after another through the single-host TCP probe and stops at the first
 * success, timing each attempt. onComplete is invoked once per call with the winning endpoint, or
 * null, plus the failures collected so far.
 */
using System.Diagnostics;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal class TcpClientWorkerWithFallback : ITcpClientWorkerWithFallback
{
    private readonly ITcpClientWorker _tcpClientWorker;
    private readonly ILogger _logger;

    public TcpClientWorkerWithFallback(ITcpClientWorker tcpClientWorker, ILogger logger)
    {
        _tcpClientWorker = tcpClientWorker;
        _logger = logger;
    }

    public async Task<bool> CanConnectTcpAsync(List<GenericEndpoint> endpoints, int port, int timeoutMillis, OnTcpUdpComplete onComplete)
    {
        List<(GenericEndpoint endpoint, long elapsedMs)> failedEndpoints = [];
        // DistinctBy keeps the first endpoint for each Url, so a repeated Url is probed only once.
        var distinctEndpoints = endpoints.DistinctBy(e => e.Url).ToList();
        var stopwatch = new Stopwatch();

        for (int i = 0; i < distinctEndpoints.Count; i++)
        {
            var endpoint = distinctEndpoints[i];
            string hostName = ExtractHostName(endpoint.Url);

            if (string.IsNullOrWhiteSpace(hostName))
            {
                _logger.Warning("TCP fallback: could not extract hostname from endpoint URL: {0}", endpoint.Url);
                // No probe is made for it, so it is recorded with 0 ms.
                failedEndpoints.Add((endpoint, elapsedMs: 0));
                continue;
            }
            stopwatch.Restart();
            bool isSuccess = await _tcpClientWorker.CanConnectTcpAsync(hostName, port, timeoutMillis).ConfigureAwait(false);
            stopwatch.Stop();
            long elapsedMs = stopwatch.ElapsedMilliseconds;
            if (isSuccess)
            {
                _logger.Debug("TCP health check succeeded on {0}:{1}. ElapsedMs: {2}", hostName, port, elapsedMs);
                // Later endpoints are never probed. Example: A fails after 3000 ms and B succeeds
                // in 120 ms, so onComplete gets (B, 120, [(A, 3000)]).
                onComplete.Invoke(endpoint, elapsedMs, failedEndpoints);
                return true;
            }

            _logger.Debug("TCP health check failed on {0}:{1}. ElapsedMs: {2}. Trying next endpoint...", hostName, port, elapsedMs);
            failedEndpoints.Add((endpoint, elapsedMs));
        }

        // Reached when every endpoint failed, or with an empty failure list when no endpoints were
        // given.
        onComplete.Invoke(null, 0, failedEndpoints);
        return false;
    }

    private static string ExtractHostName(string endpointUrl)
    {
        if (string.IsNullOrWhiteSpace(endpointUrl))
        {
            return string.Empty;
        }
        if (Uri.TryCreate(endpointUrl, UriKind.Absolute, out var uri))
        {
            return uri.Host;
        }
        // If it's not a valid absolute URI (e.g. bare IP or hostname), treat the whole string as hostname.
        return endpointUrl.Trim();
    }
}
