/*
 * Every public call funnels into SendWithTimeout. It adds the caller's cookies to the shared
 * container, builds a fresh request for each attempt, bounds each attempt with a linked timeout
 * token, and retries 5xx answers and transport failures when retries are on. The typed calls then
 * pass the response through ReadJson or EnsureSuccess, which turn non-success statuses and JSON
 * errors into mapped exceptions. GetResponse, Send and PostLazy return the raw response, which the
 * caller must dispose. Cookies set by servers build up in the container across calls and can be
 * read back with GetCookies.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.Mappers;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;

/// <summary>
/// Sends requests to a single address over one HttpClient that keeps its cookies. Every call is
/// bounded by its own timeout; failures come out as the client exceptions the mapper builds, which
/// is what the fallback worker inspects to decide whether to try the next endpoint.
/// </summary>
internal class HttpClientWorker : IHttpClientWorker
{
    /// <summary>
    /// With retries on, a request that gets no answer or a 5xx is sent up to this many times.
    /// </summary>
    private const int MaxAttempts = 3;
    /// <summary>
    /// The delay grows linearly with the attempt number: 500 ms after the first attempt and 1000 ms
    /// after the second, so three attempts add at most 1500 ms of waiting.
    /// </summary>
    private const int RetryDelayMilliSeconds = 500;
    private const string JsonMediaType = "application/json";

    private readonly HttpClient _httpClient;
    /// <summary>
    /// Shared by every call through this worker, so cookies a server sets are sent again on later
    /// requests to matching URIs.
    /// </summary>
    private readonly CookieContainer _cookieContainer = new();
    private readonly IHttpClientWorkerExceptionMapper _exceptionMapper;
    private readonly bool _retryEnabled;
    private readonly ILogger _logger;

    public HttpClientWorker(ProxySettings proxySettings, bool retryEnabled,
        IHttpClientWorkerExceptionMapper exceptionMapper, ILogger logger)
    {
        _retryEnabled = retryEnabled;
        _exceptionMapper = exceptionMapper;
        _logger = logger;

        var handler = new HttpClientHandler
        {
            CookieContainer = _cookieContainer,
            UseCookies = true,
        };
        // No settings means the machine's proxy configuration.
        switch (proxySettings?.ProxyType ?? ProxyType.SystemProxy)
        {
            case ProxyType.NoProxy:
                handler.UseProxy = false;
                break;
            case ProxyType.CustomProxy:
                handler.UseProxy = true;
                handler.Proxy = new WebProxy($"http://{proxySettings.ProxyAddress}:{proxySettings.ProxyPort}");
                break;
            default:
                handler.UseProxy = true;
                handler.Proxy = HttpClient.DefaultProxy;
                break;
        }

        // The per-call timeout is applied with a cancellation token instead.
        _httpClient = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
    }

    /// <summary>
    /// Query parameters are added to the URI. No status check is done, and the caller owns the
    /// returned response.
    /// </summary>
    public Task<HttpResponseMessage> GetResponse(Uri uri, IDictionary<string, string> query,
        IDictionary<string, string> requestHeaders = null, List<WebCookie> cookies = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default)
    {
        return SendWithTimeout(HttpMethod.Get, AddQuery(uri, query), null, requestHeaders, cookies,
            timeoutInMilliSeconds, cancellationToken);
    }

    public async Task<TResponse> Get<TResponse>(Uri uri, IDictionary<string, string> query,
        IDictionary<string, string> requestHeaders = null, List<WebCookie> cookies = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default) where TResponse : class
    {
        // The full URI is kept so that JSON and status errors name the same URI that was
        // requested.
        var fullUri = AddQuery(uri, query);
        using var response = await SendWithTimeout(HttpMethod.Get, fullUri, null, requestHeaders, cookies,
            timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false);
        return await ReadJson<TResponse>(fullUri, HttpMethod.Get, response).ConfigureAwait(false);
    }

    public async Task<byte[]> GetByteArray(Uri uri, uint timeoutInMilliSeconds, CancellationToken cancellationToken = default)
    {
        using var response = await SendWithTimeout(HttpMethod.Get, uri, null, null, null,
            timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false);
        // The body is already buffered because SendWithTimeout uses ResponseContentRead, so this
        // read is not covered by the per-call timeout.
        EnsureSuccess(uri, response);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<TResponse> Post<TRequest, TResponse>(Uri uri, TRequest request,
        IDictionary<string, string> requestHeaders = null, List<WebCookie> cookies = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default) where TRequest : class where TResponse : class
    {
        // A null request object sends the POST with no content.
        var body = SerializeBody(uri, HttpMethod.Post, request);
        using var response = await SendWithTimeout(HttpMethod.Post, uri, body, requestHeaders, cookies,
            timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false);
        return await ReadJson<TResponse>(uri, HttpMethod.Post, response).ConfigureAwait(false);
    }

    public async Task<TResponse> Delete<TResponse>(Uri uri, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, object requestObject = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default) where TResponse : class
    {
        // The optional request object becomes a JSON body on the DELETE; without it no content is
        // sent.
        var body = SerializeBody(uri, HttpMethod.Delete, requestObject);
        using var response = await SendWithTimeout(HttpMethod.Delete, uri, body, requestHeaders, cookies,
            timeoutInMilliSeconds, cancellationToken).ConfigureAwait(false);
        return await ReadJson<TResponse>(uri, HttpMethod.Delete, response).ConfigureAwait(false);
    }

    public Task<HttpResponseMessage> Send(HttpMethod method, Uri uri, IDictionary<string, string> requestHeaders = null,
        List<WebCookie> cookies = null, object requestObject = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default)
    {
        // Like GetResponse, this returns the response whatever its status and leaves disposal to
        // the caller.
        var body = SerializeBody(uri, method, requestObject);
        return SendWithTimeout(method, uri, body, requestHeaders, cookies, timeoutInMilliSeconds, cancellationToken);
    }

    public List<WebCookie> GetCookies(Uri uri)
    {
        // Returns the container's cookies for the URI, both those passed in by callers and those
        // set by servers. An Expires of DateTime.MinValue marks a session cookie and maps to null.
        return _cookieContainer.GetCookies(uri)
            .Select(c => new WebCookie
            {
                Domain = c.Domain,
                Name = c.Name,
                Value = c.Value,
                Path = c.Path,
                Expires = c.Expires == DateTime.MinValue ? null : c.Expires,
                HttpOnly = c.HttpOnly,
                Secure = c.Secure,
            })
            .ToList();
    }

    public Task<HttpResponseMessage> PostLazy(Uri uri, string requestString,
        IDictionary<string, string> requestHeaders = null, List<WebCookie> cookies = null,
        uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
        CancellationToken cancellationToken = default)
    {
        // The string is sent as-is, as UTF-8 content labelled application/json.
        return SendWithTimeout(HttpMethod.Post, uri, requestString, requestHeaders, cookies,
            timeoutInMilliSeconds, cancellationToken);
    }

    /// <summary>
    /// Returns the response whatever its status; only a request that gets no answer throws.
    /// </summary>
    private async Task<HttpResponseMessage> SendWithTimeout(HttpMethod method, Uri uri, string? body,
        IDictionary<string, string>? requestHeaders, List<WebCookie>? cookies, uint timeoutInMilliSeconds,
        CancellationToken cancellationToken)
    {
        // Cookies are added once, before the attempts. They stay in the container for later calls
        // as well.
        AddCookies(uri, cookies);
        var attempts = _retryEnabled ? MaxAttempts : 1;
        for (var attempt = 1; ; attempt++)
        {
            // A new linked source on each attempt gives every attempt the full timeout, and the
            // caller's token still cancels it. Example: a 10000 ms timeout with retries on can
            // take up to 30000 ms plus 1500 ms of delays.
            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutSource.CancelAfter(TimeSpan.FromMilliseconds(timeoutInMilliSeconds));
            // A new request is built each time because an HttpRequestMessage cannot be sent twice.
            using var request = BuildRequest(method, uri, body, requestHeaders);
            try
            {
                var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseContentRead, timeoutSource.Token)
                    .ConfigureAwait(false);
                // On the last attempt a 5xx is returned instead of retried, so callers see it
                // through EnsureSuccess or in the raw response.
                if (attempt < attempts && (int)response.StatusCode >= 500)
                {
                    _logger.Warning("{0} {1} answered {2}, retrying (attempt {3} of {4})", method, uri.Host,
                        (int)response.StatusCode, attempt, attempts);
                    response.Dispose();
                    // This delay uses the caller's token; a cancellation here is caught by the
                    // OperationCanceledException handler below.
                    await Task.Delay(RetryDelayMilliSeconds * attempt, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                return response;
            }
            catch (HttpRequestException e) when (attempt < attempts)
            {
                // While attempts remain, transport failures are retried. On the last attempt the
                // filter is false and the next handler maps the exception with no response.
                _logger.Warning("{0} {1} failed: {2}, retrying (attempt {3} of {4})", method, uri.Host, e.Message,
                    attempt, attempts);
                await Task.Delay(RetryDelayMilliSeconds * attempt, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                _logger.Error("{0} {1} failed: {2}", method, uri.Host, e.Message);
                throw _exceptionMapper.MapHttpRequestException(uri, null, e);
            }
            catch (OperationCanceledException e)
            {
                // A timeout and a cancellation by the caller both arrive here, and both are logged
                // and mapped the same way.
                _logger.Error("{0} {1} got no answer within {2} ms", method, uri.Host, timeoutInMilliSeconds);
                throw _exceptionMapper.MapOperationCanceledException(uri, e);
            }
        }
    }

    private static HttpRequestMessage BuildRequest(HttpMethod method, Uri uri, string? body,
        IDictionary<string, string>? requestHeaders)
    {
        var request = new HttpRequestMessage(method, uri);
        if (body != null)
        {
            // Any body is sent as UTF-8 with the JSON media type. A caller's Content-Type header
            // can replace that type below.
            request.Content = new StringContent(body, Encoding.UTF8, JsonMediaType);
        }

        if (requestHeaders != null)
        {
            foreach (var header in requestHeaders)
            {
                // Callers name the content type "ContentType" or "Content-Type".
                var name = header.Key.Equals("ContentType", StringComparison.OrdinalIgnoreCase) ? "Content-Type" : header.Key;
                // Content headers such as Content-Type can only go on the content.
                if (!request.Headers.TryAddWithoutValidation(name, header.Value) && request.Content != null)
                {
                    // The existing value is removed first because StringContent has already set
                    // Content-Type, so the caller's value replaces it rather than being refused. A
                    // content header is dropped when the request has no body.
                    request.Content.Headers.Remove(name);
                    request.Content.Headers.TryAddWithoutValidation(name, header.Value);
                }
            }
        }

        return request;
    }

    private void AddCookies(Uri uri, List<WebCookie>? cookies)
    {
        if (cookies == null)
        {
            return;
        }

        foreach (var webCookie in cookies)
        {
            // A missing path defaults to "/", and an empty domain defaults to the request host.
            var cookie = new Cookie(webCookie.Name, webCookie.Value, webCookie.Path ?? "/",
                string.IsNullOrEmpty(webCookie.Domain) ? uri.Host : webCookie.Domain)
            {
                HttpOnly = webCookie.HttpOnly,
                Secure = webCookie.Secure,
            };
            if (webCookie.Expires is { } expires)
            {
                cookie.Expires = expires;
            }

            _cookieContainer.Add(uri, cookie);
        }
    }

    private static Uri AddQuery(Uri uri, IDictionary<string, string>? query)
    {
        if (query == null || query.Count == 0)
        {
            return uri;
        }

        // Keys and values are percent-escaped, and null values become empty. Example: key q with
        // value "a b" gives "q=a%20b".
        var queryString = string.Join("&", query.Select(q =>
            $"{Uri.EscapeDataString(q.Key)}={Uri.EscapeDataString(q.Value ?? "")}"));
        var builder = new UriBuilder(uri);
        builder.Query = string.IsNullOrEmpty(builder.Query) ? queryString : builder.Query.TrimStart('?') + "&" + queryString;
        return builder.Uri;
    }

    private string? SerializeBody(Uri uri, HttpMethod method, object? requestObject)
    {
        if (requestObject == null)
        {
            return null;
        }

        try
        {
            return JsonConvert.Serialize(requestObject);
        }
        catch (JsonException e)
        {
            // Serialization errors are mapped with the HTTP method name before anything is sent.
            throw _exceptionMapper.MapJsonException(uri, method.Method, e);
        }
    }

    private void EnsureSuccess(Uri uri, HttpResponseMessage response)
    {
        try
        {
            // Throws for any status outside 2xx; the catch logs the code and maps the exception
            // with the response attached.
            response.EnsureSuccessStatusCode();
        }
        catch (HttpRequestException e)
        {
            _logger.Error("{0} answered {1}", uri.Host, (int)response.StatusCode);
            throw _exceptionMapper.MapHttpRequestException(uri, response, e);
        }
    }

    /// <summary>
    /// A non-success status throws; an empty body gives null.
    /// </summary>
    private async Task<TResponse> ReadJson<TResponse>(Uri uri, HttpMethod method, HttpResponseMessage response)
        where TResponse : class
    {
        EnsureSuccess(uri, response);
        // The content is read only after the status check has passed.
        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(content))
        {
            // A blank body returns null even though the signature is non-nullable, so callers of
            // Get, Post and Delete must allow null.
            return null!;
        }

        try
        {
            // A body that does not parse as TResponse becomes a mapped JSON exception naming the
            // URI and method.
            return JsonConvert.Deserialize<TResponse>(content)!;
        }
        catch (JsonException e)
        {
            throw _exceptionMapper.MapJsonException(uri, method.Method, e);
        }
    }
}
