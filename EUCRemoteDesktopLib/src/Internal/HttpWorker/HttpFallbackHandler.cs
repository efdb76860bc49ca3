/*
 * Summarises a fallback run for logging and telemetry and returns the URL to report with the total
 * time spent. A successful endpoint is logged at debug level and becomes the reported URL;
 * otherwise the last failed URL is used. Each failed attempt is logged as a warning and its time
 * added to the total. A dual-stack IPv6 failure followed by a legacy IPv4 success emits the
 * IPv6Fallback count and latency metrics. Any exception inside is logged and yields ("", 0).
 */
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;

internal class HttpFallbackHandler : IHttpFallbackHandler
{
    private readonly ILogger _logger;

    public HttpFallbackHandler(ILogger logger)
    {
        _logger = logger;
    }

    public (string, long) Handle(string operation, HttpMethod method, ExecutedEndpoint successEndpoint, List<ExecutedEndpoint> failedEndpoints)
    {
        try
        {
            string endpoint = "";
            if (successEndpoint?.Endpoint?.Url is { } endpointUrl && !String.IsNullOrWhiteSpace(endpointUrl))
            {
                Uri successEndpointUri = new Uri(endpointUrl);
                endpoint = endpointUrl;
                _logger.Debug($"{operation} {method} to endpoint host: {successEndpointUri.Host} Succeed. ElapsedMillseconds: {successEndpoint.ElapsedMilliseconds}.");
            }
            else
            {
                // With no usable success URL, the last attempted endpoint is reported, or "" if
                // nothing was attempted.
                endpoint = failedEndpoints.LastOrDefault()?.Endpoint?.Url ?? "";
            }

            long totalLatency = successEndpoint?.ElapsedMilliseconds ?? 0;
            if (failedEndpoints.Count == 0)
            {
                return (endpoint, totalLatency);
            }
            
            // False when the run failed, so the IPv6 metrics are emitted only when a legacy IPv4
            // endpoint actually succeeded.
            var succeedTypeIsLEGACY = successEndpoint?.Endpoint?.Type == EndpointType.LEGACY_IPV4;
            
            foreach (var e in failedEndpoints)
            {
                if (e.Endpoint?.Url is { } failedEndpointUrl && !String.IsNullOrWhiteSpace(failedEndpointUrl))
                {
                    Uri failEndpointUri = new Uri(failedEndpointUrl);
                    _logger.Warning($"{operation} {method} to  endpoint host: {failEndpointUri.Host} with type: {e.Endpoint?.Type} due to {e.Exception}. ElapsedMillseconds: {e.ElapsedMilliseconds}");
                    if (e.Endpoint?.Type == EndpointType.DUAL_STACK_IPV6  && succeedTypeIsLEGACY)
                    {
                        var exceptionMsg = e.Exception?.Message ?? "";
                        Internal.Telemetry.Metric.Emit(operation, "IPv6Fallback", 1, new KeyValuePair<string, string>("Reason", exceptionMsg));
                        Internal.Telemetry.Metric.Emit(operation, "IPv6FallbackLatency", e.ElapsedMilliseconds, new KeyValuePair<string, string>("Reason", exceptionMsg));
                    }
                }
                // Failed attempts with blank URLs are not logged but still add to the latency. For
                // example, a 120 ms success after failures of 300 ms and 50 ms returns a total of
                // 470.
                totalLatency += e.ElapsedMilliseconds;
            }
            return (endpoint, totalLatency);
        }
        catch (Exception e)
        {
            _logger.Error($"HttpFallbackHandler failed due to unexpected exception: {e}");
            return ("", 0);
        }
    }
}
