/*
 * Probes each distinct endpoint in list order with the single-host UDP check and stops at the
 * first success. Failed endpoints are collected with their elapsed times. The callback runs once
 * at the end, with either the winning endpoint and its time or null, 0 and every failure. The
 * returned tuple matches that call, and an empty list goes straight to the failure case.
 */
using System.Diagnostics;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal class UdpClientWorkerWithFallback : IUdpClientWorkerWithFallback
{
    private readonly IUdpClientWorker _udpClientWorker;
    private readonly ILogger _logger;

    public UdpClientWorkerWithFallback(IUdpClientWorker udpClientWorker, ILogger logger)
    {
        _udpClientWorker = udpClientWorker;
        _logger = logger;
    }

    public async Task<(bool Success, int ElapsedMs)> CanConnectUdpAsync(
        List<GenericEndpoint> endpoints,
        int port,
        int timeoutMillis,
        OnTcpUdpComplete onComplete)
    {
        var failedEndpoints = new List<(GenericEndpoint Endpoint, long ElapsedMilliseconds)>();
        // DistinctBy keeps the first entry for each Url, so two entries with the same Url but
        // different types are probed only once, as the first one.
        var distinctEndpoints = endpoints.DistinctBy(e => e.Url).ToList();
        var sw = new Stopwatch();

        for (int i = 0; i < distinctEndpoints.Count; i++)
        {
            var endpoint = distinctEndpoints[i];
            var hostName = ExtractHostName(endpoint.Url);

            if (string.IsNullOrWhiteSpace(hostName))
            {
                _logger.Warning("UDP fallback: could not extract hostname from endpoint URL: {0}", endpoint.Url);
                // An endpoint with no usable host is recorded as failed with 0 ms and is never
                // probed.
                failedEndpoints.Add((endpoint, 0));
                continue;
            }

            sw.Restart();
            var success = await _udpClientWorker.CanConnectUdpAsync(hostName, port, timeoutMillis).ConfigureAwait(false);
            sw.Stop();
            var elapsedMs = sw.ElapsedMilliseconds;

            if (success)
            {
                _logger.Debug("UDP health check succeeded on {0}:{1}. ElapsedMs: {2}", hostName, port, elapsedMs);
                onComplete(endpoint, elapsedMs, failedEndpoints);
                return (true, (int)elapsedMs);
            }

            _logger.Debug("UDP health check failed on {0}:{1}. ElapsedMs: {2}. Trying next endpoint...", hostName, port, elapsedMs);
            failedEndpoints.Add((endpoint, elapsedMs));
        }

        onComplete(null, 0, failedEndpoints);
        return (false, 0);
    }

    /// <summary>
    /// An absolute URI yields only its host, dropping scheme, port and path; any other non-blank
    /// value is taken as a host name after trimming surrounding spaces.
    /// </summary>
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

        return endpointUrl.Trim();
    }
}
