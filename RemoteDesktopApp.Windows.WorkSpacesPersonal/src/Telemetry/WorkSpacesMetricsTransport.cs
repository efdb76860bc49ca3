using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// HTTP POST delivery for application metrics on WorkSpaces Personal.
/// POSTs the gzip-compressed payload to the region's metrics endpoints
/// with a 10-second timeout.
/// </summary>
public sealed class WorkSpacesMetricsTransport : IMetricsTransport
{
    /// <summary>
    /// One shared client for all publishes, so connections are reused; the 10-second timeout covers
    /// each endpoint attempt.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(10)
    };

    // volatile ensures the background thread sees the latest endpoint list after it is updated.
    private volatile List<EUCRemoteDesktopLib.Models.GenericEndpoint> _endpoints;
    private ILogger _logger;

    /// <summary>
    /// Updates the endpoint list for the current region.
    /// </summary>
    public void SetEndpoints(List<EUCRemoteDesktopLib.Models.GenericEndpoint> endpoints)
    {
        _endpoints = endpoints;
    }

    public void SetLogger(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// POSTs <paramref name="gzipPayload"/> to the current region's
    /// metrics endpoints. Returns true when any endpoint returns 2xx. No-ops (returns false)
    /// when no endpoints are configured yet.
    /// </summary>
    public async Task<bool> PublishAsync(byte[] gzipPayload, int apiVersion)
    {
        // Copied to a local so a concurrent SetEndpoints cannot change the list part way through
        // the loop.
        var endpoints = _endpoints;
        if (endpoints == null || endpoints.Count == 0)
            return false;

        foreach (var endpoint in endpoints)
        {
            // Endpoints with no URL are skipped rather than counted as failures.
            if (string.IsNullOrEmpty(endpoint.Url)) continue;
            try
            {
                var fullUrl = endpoint.Url.TrimEnd('/') + "/put-metrics";
                using var content = new ByteArrayContent(gzipPayload);
                // The body is gzipped JSON: the type stays application/json and Content-Encoding
                // tells the server to decompress it.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                content.Headers.ContentEncoding.Add("gzip");
                using var response = await HttpClient.PostAsync(fullUrl, content);

                if (response.IsSuccessStatusCode)
                {
                    // Request was successful.
                    _logger?.Info($"Sent Metrics Request to {fullUrl}");
                    // The first 2xx wins; the remaining endpoints are never tried.
                    return true;
                }

                _logger?.Warning($"Metrics publish to {fullUrl} returned {(int)response.StatusCode}");
            }
            catch (Exception ex)
            {
                // Any exception, including a timeout, is logged and the next endpoint is tried.
                _logger?.Warning($"Metrics publish to {endpoint.Url} failed: {ex.Message}");
            }
        }

        // False means every endpoint failed or was skipped.
        return false;
    }
}
