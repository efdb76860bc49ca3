using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.Mappers;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;

/// <summary>
/// Each call builds a new worker over its own HttpClient for the given proxy setting.
/// </summary>
internal class HttpClientWorkerFactory : IHttpClientWorkerFactory
{
    private readonly ILogger _logger;

    public HttpClientWorkerFactory(ILogger logger)
    {
        _logger = logger;
    }

    public IHttpClientWorkerWithFallback Create(ProxySettings proxySetting, bool retryEnabled = false)
    {
        return new HttpClientWorkerWithFallback(CreateWithoutFallback(proxySetting, retryEnabled));
    }

    public IHttpClientWorker CreateWithoutFallback(ProxySettings proxySetting, bool retryEnabled)
    {
        return new HttpClientWorker(proxySetting, retryEnabled, new HttpClientWorkerExceptionMapper(), _logger);
    }
}
