/*
 * Sends each HTTP call to a list of endpoints in order, moving on to the next endpoint when a
 * failure counts as retryable. Each public request method wraps the matching IHttpClientWorker
 * call in a lambda that stores its result in a captured local. OperateWithFallback then invokes
 * that lambda once per distinct URL and times each attempt. When the loop ends in success or a
 * rethrow, OnComplete receives the successful ExecutedEndpoint (null on final failure) and every
 * failed attempt. ShouldFallback decides whether an exception ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;
internal class HttpClientWorkerWithFallback : IHttpClientWorkerWithFallback
{
    /// <summary>
    /// The operation receives the endpoint URL and must store its own result through a captured
    /// variable, because the delegate returns only a Task.
    /// </summary>
    public delegate Task FallbackOperation(string endpoint);
    private readonly IHttpClientWorker _httpClientWorker;

    public HttpClientWorkerWithFallback(IHttpClientWorker httpClientWorker)
    {
        _httpClientWorker = httpClientWorker;
    }

    public async Task<HttpResponseMessage> GetResponse(List<GenericEndpoint> endpoints,
        IDictionary<string, string> query,
        OnComplete onComplete, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds, CancellationToken cancellationToken = default)
    {
        // Stays null if the endpoint list is empty, because the loop then never runs; in that case
        // onComplete is never called either.
        HttpResponseMessage result = null;
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            // A malformed URL makes new Uri throw UriFormatException here. That is not a client
            // exception, so ShouldFallback lets the loop try the next endpoint.
            result = await _httpClientWorker.GetResponse(new Uri(endpoint), query, requestHeaders, cookies, timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);
        
        return result!;
    }

    public async Task<TResponse> Get<TResponse>(
        List<GenericEndpoint> endpoints,
        IDictionary<string, string> query,
        OnComplete onComplete, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds, CancellationToken cancellationToken = default)
        where TResponse : class
    {
        TResponse result = default;
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            result = await _httpClientWorker.Get<TResponse>(new Uri(endpoint), query, requestHeaders, cookies, timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);

        return result!;
    }
    
    public async Task<byte[]> GetByteArray(
        List<GenericEndpoint> endpoints,
        uint timeoutInMilliSeconds, OnComplete onComplete, 
        CancellationToken cancellationToken = default)
    {
        // Starts as an empty array, so an empty endpoint list returns an empty array rather than
        // null.
        var result = Array.Empty<byte>();
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            result = await _httpClientWorker.GetByteArray(new Uri(endpoint), timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);

        return result;
    }

    public async Task<TResponse> Post<TRequest, TResponse>(List<GenericEndpoint> endpoints,
        TRequest request, OnComplete onComplete, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default)
        where TResponse : class
        where TRequest : class
    {
        TResponse result = default;
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            result = await _httpClientWorker.Post<TRequest, TResponse>(new Uri(endpoint), request, requestHeaders, cookies, timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);

        return result!;
    }

    public async Task<TResponse> Delete<TResponse>(List<GenericEndpoint> endpoints,
        OnComplete onComplete, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, object requestObject = null, uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default)
        where TResponse : class
    {
        TResponse result = default;
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            result = await _httpClientWorker.Delete<TResponse>(new Uri(endpoint), requestHeaders, cookies, requestObject, timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);

        return result!;
    }

    public async Task<HttpResponseMessage> Send(HttpMethod method, List<GenericEndpoint> endpoints, 
        OnComplete onComplete, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, object requestObject = null, uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default)
    {
        HttpResponseMessage result = null;
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            result = await _httpClientWorker.Send(method, new Uri(endpoint), requestHeaders, cookies, requestObject, timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);

        return result!;
    }

    public async Task<HttpResponseMessage> PostLazy(
        List<GenericEndpoint> endpoints,
        string requestString, OnComplete onComplete, IDictionary<string, string> requestHeaders = null, List<WebCookie> cookies = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds, CancellationToken cancellationToken = default)
    {
        HttpResponseMessage result = null;
        await OperateWithFallback(endpoints, async (endpoint) => 
        {
            result = await _httpClientWorker.PostLazy(new Uri(endpoint), requestString, requestHeaders, cookies, timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false); 
        }, onComplete);

        return result!;
    }

    public async Task OperateWithFallback(List<GenericEndpoint> endpoints, FallbackOperation op,
        OnComplete onComplete)
    {
        var failedExecutedEndpoints = new List<ExecutedEndpoint>();
        // DistinctBy keeps the first endpoint for each URL in the original order. For example, [A,
        // A, B] tries A once, then B; a duplicate URL with a different endpoint type is dropped.
        List<GenericEndpoint> distinctEndpoints = endpoints.DistinctBy(e => e.Url).ToList();
        // One stopwatch serves every attempt; Restart resets it, so each elapsed value covers a
        // single endpoint only.
        var stopwatch = new Stopwatch();
        
        for (var i = 0; i < distinctEndpoints.Count; i++)
        {
            GenericEndpoint endpoint = distinctEndpoints[i];
            // Decides whether a failure on this endpoint must be rethrown, because no endpoint is
            // left to fall back to.
            bool isLastExecution = i == distinctEndpoints.Count - 1;
            
            try
            {
                stopwatch.Restart();
                await op.Invoke(endpoint.Url);
                // The clock stops before onComplete runs, so callback time is not counted against
                // the endpoint.
                stopwatch.Stop();
                
                long elapsedMs = stopwatch.ElapsedMilliseconds;
                onComplete.Invoke(new ExecutedEndpoint(endpoint, elapsedMs), failedExecutedEndpoints);
                // The first success ends the loop; the remaining endpoints are never contacted.
                break;
            }
            catch (Exception ex)
            {
                stopwatch.Stop();
                long elapsedMs = stopwatch.ElapsedMilliseconds;
                // Recorded before the rethrow decision, so the final failed list includes the
                // attempt that ended the loop.
                failedExecutedEndpoints.Add(new ExecutedEndpoint(endpoint, elapsedMs, ex));
                
                // For example, with endpoints A and B, a timeout on A moves on to B. A non-listed
                // client error on A rethrows at once, and B is never tried.
                if (isLastExecution || !ShouldFallback(ex))
                {
                    // A null success endpoint tells the callback that every attempt failed or the
                    // loop stopped early.
                    onComplete.Invoke(null!, failedExecutedEndpoints);
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }
            }
        }
    }

    /// <summary>
    /// Network error codes that count as transient enough to try another endpoint.
    /// </summary>
    private static HashSet<ErrorCode> NetworkFallbackExceptions = new HashSet<ErrorCode>
    {
        ErrorCode.HttpClient3xxNetworkError,
        ErrorCode.HttpClient4xxNetworkError,
        ErrorCode.HttpClient5xxNetworkError,
        ErrorCode.HttpClientUnknownNetworkError,
        ErrorCode.HttpClientSocketNetworkError,
        ErrorCode.HttpClientTimeoutError
    };

    /// <summary>
    /// Broker error code strings that also allow another endpoint, matched case-sensitively by the
    /// default string comparer.
    /// </summary>
    private static HashSet<string> BrokerFallbackExceptions = new HashSet<string>
    {
        "ACCESS_DENIED"
    };

    private static bool ShouldFallback(Exception e)
    {
        // WorkspacesBrokerException derives from WorkspacesClientException, so this check also
        // applies to broker errors through their overridden ErrorCode.
        if (e is WorkspacesClientException { ErrorCode: ErrorCode errorCode } &&
            NetworkFallbackExceptions.Contains(errorCode))
        {
            return true;
        }

        if (e is WorkspacesBrokerException { Error: { Code: string brokerErrorCode } } &&
            BrokerFallbackExceptions.Contains(brokerErrorCode))
        {
            return true;
        }

        // Any other client or broker exception stops the fallback, since trying elsewhere is not
        // expected to help.
        if (e is WorkspacesClientException || e is WorkspacesBrokerException)
        {
            return false;
        }

        // Exceptions outside this hierarchy, such as UriFormatException, move on to the next
        // endpoint.
        return true;
    }
}
