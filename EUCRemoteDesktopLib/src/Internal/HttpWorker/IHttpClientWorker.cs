/*
 * Declares HTTP calls against one Uri. Get, Post and Delete return a typed result, while
 * GetResponse, Send and PostLazy return the raw HttpResponseMessage. It also declares byte
 * downloads and cookie lookup. Request calls take optional headers, cookies, a timeout in
 * milliseconds and a cancellation token.
 */
using System.Net.Http;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;

internal interface IHttpClientWorker
{
    /// <summary>
    /// 10000 ms is the default timeout for every call here and in the fallback worker.
    /// </summary>
    public const uint ApiDefaultTimeoutInMilliSeconds = 10000; // 10 seconds
    /// <summary>
    /// 60 × 60 × 1000 = 3,600,000 ms. It is declared int, unlike the uint default. As a
    /// non-negative constant it converts to uint implicitly.
    /// </summary>
    public const int DownloadTimeoutInMilliSeconds = 60 * 60 * 1000; // 1 hour

    Task<HttpResponseMessage> GetResponse(
    Uri uri,
    IDictionary<string, string> query,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default);
    Task<TResponse> Get<TResponse>(
    Uri uri,
    IDictionary<string, string> query,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default) where TResponse : class;
    /// <summary>
    /// The timeout has no default, so every caller must choose one.
    /// </summary>
    Task<byte[]> GetByteArray(Uri uri, uint timeoutInMilliSeconds, CancellationToken cancellationToken = default);
    /// <summary>
    /// TRequest and TResponse are both restricted to reference types.
    /// </summary>
    Task<TResponse> Post<TRequest, TResponse>(
    Uri uri,
    TRequest request,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default) where TRequest : class where TResponse : class;
    /// <summary>
    /// Any request body is an untyped object, and it is null by default.
    /// </summary>
    Task<TResponse> Delete<TResponse>(
    Uri uri,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    object requestObject = null,
    uint timeoutInMilliSeconds = ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default) where TResponse : class;
    Task<HttpResponseMessage> Send(
    HttpMethod method,
    Uri uri,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    object requestObject = null,
    uint timeoutInMilliSeconds = ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default);

    /// <summary>
    /// This lookup is synchronous.
    /// </summary>
    List<WebCookie> GetCookies(Uri uri);

    /// <summary>
    /// Takes a body that is already a string and returns the raw response.
    /// </summary>
    Task<HttpResponseMessage> PostLazy(
    Uri uri,
    string requestString,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default);
}
