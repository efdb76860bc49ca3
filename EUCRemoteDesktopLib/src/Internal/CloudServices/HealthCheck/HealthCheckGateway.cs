using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.HttpWorker;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal class HealthCheckGateway : IHealthCheckGateway
{
    private const string _healthyPingResponse = "healthy";
    private readonly ITcpClientWorkerWithFallback _tcpClientWorkerWithFallback;
    private readonly IUdpClientWorkerWithFallback _udpClientWorkerWithFallback;
    private readonly IHttpClientWorkerFactory _httpClientWorkerFactory;
    private readonly ILogger _logger;

    public HealthCheckGateway(ITcpClientWorkerWithFallback tcpClientWorkerWithFallback, 
                              IUdpClientWorkerWithFallback udpClientWorkerWithFallback,
                              IHttpClientWorkerFactory httpClientWorkerFactory, 
                              ILogger logger)
    {
        _tcpClientWorkerWithFallback = tcpClientWorkerWithFallback;
        _udpClientWorkerWithFallback = udpClientWorkerWithFallback;
        _httpClientWorkerFactory = httpClientWorkerFactory;
        _logger = logger;
    }

    /// <summary>
    /// Performs a health check against the specified URL by sending an HTTP request.
    /// </summary>
    /// <param name="internetIndicatorUrl">The GET request target URL</param>
    /// <param name="timeoutMillis">A tiemout in milliseconds for how long we should wait before timing out if no respone received</param>
    /// <param name="proxySettings">Optional proxy settings to route the request through</param>
    /// <returns>
    /// Returns <c>true</c> if the response content contains "healthy". Returns <c>false</c> if:
    /// - The response is null (e.g., endpoint unreachable or proxy configuration issue)
    /// - The response content is null or empty
    /// - The response content does not contain "healthy"
    /// </returns>
    public async Task<bool> CheckInternetConnectivity(string internetIndicatorUrl, uint timeoutMillis, ProxySettings proxySettings)
    {
        // This worker has no fallback, so a single failed request decides the result.
        var httpClientWorker = _httpClientWorkerFactory.CreateWithoutFallback(proxySettings, retryEnabled: false);

        // A null response means the request itself failed. Content still has to be checked below,
        // since any reply body is accepted.
        var fullHttpResponse = await httpClientWorker.GetResponse(new Uri(internetIndicatorUrl), null, null, null, timeoutMillis).ConfigureAwait(false);

        if (fullHttpResponse is null)
        {
            _logger.Debug("Internet health check returned null response.");
            return false;
        }

        var responseContent = await fullHttpResponse.Content.ReadAsStringAsync().ConfigureAwait(false);

        // Contains is a case-sensitive substring match, so a body such as "unhealthy" also passes.
        if (responseContent is null || !responseContent.Contains(_healthyPingResponse))
        {
            _logger.Debug("Internet health check response did not contain expected healthy indicator. Content length: {0}", responseContent?.Length ?? 0);
            return false;
        }

        return true;
    }

    public async Task<bool> CheckTcpConnectivity(List<GenericEndpoint> endpoints, int port, int timeoutMillis)
    {
        // Endpoints are tried one at a time until one succeeds. The callback receives every
        // failure recorded before that point.
        return await _tcpClientWorkerWithFallback.CanConnectTcpAsync(
            endpoints, port, timeoutMillis,
            onComplete: (succeededEndpoint, elapsedMs, failedEndpoints) =>
                LogFallbackResult("TCP", succeededEndpoint, elapsedMs, failedEndpoints))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The elapsed time of the successful endpoint comes from the UDP worker unchanged.
    /// </summary>
    public async Task<(bool Success, int ElapsedMs)> CheckUdpConnectivity(List<GenericEndpoint> endpoints, int port, int timeoutMillis)
    {
        return await _udpClientWorkerWithFallback.CanConnectUdpAsync(
            endpoints, port, timeoutMillis,
            onComplete: (succeededEndpoint, elapsedMs, failedEndpoints) =>
                LogFallbackResult("UDP", succeededEndpoint, elapsedMs, failedEndpoints))
            .ConfigureAwait(false);
    }

    private void LogFallbackResult(string protocol, GenericEndpoint? succeededEndpoint, long elapsedMs, List<(GenericEndpoint endpoint, long elapsedMs)> failedEndpoints)
    {
        if (succeededEndpoint is not null)
        {
            _logger.Debug("{0} health check succeeded on {1}. ElapsedMs: {2}", protocol, succeededEndpoint.Url, elapsedMs);
        }

        // Each failure is logged at warning level even when the check later succeeds on a later
        // endpoint.
        foreach (var (endpoint, ms) in failedEndpoints)
        {
            _logger.Warning("{0} health check failed on {1}. ElapsedMs: {2}", protocol, endpoint.Url, ms);
        }
    }
}
