/*
 * Mirrors the single-endpoint worker, but each call takes a list of GenericEndpoint instead of one
 * Uri, plus an OnComplete callback. The callback receives one succeeded endpoint and the list of
 * failed ones. Default timeouts point at IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds, so
 * both workers share the same 10 second default. Changing that constant changes both.
 */
using System.Net.Http;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;
/// <summary>
/// Reports which endpoint succeeded and which failed. The handler in IHttpFallbackHandler takes the
/// same pair along with an operation name and a method.
/// </summary>
internal delegate void OnComplete(
ExecutedEndpoint succeedEndpoint,
List<ExecutedEndpoint> failedEndpoints
);

internal interface IHttpClientWorkerWithFallback
{
    /// <summary>
    /// Returns the raw response. Unlike Get, TResponse is not involved, so the caller reads and
    /// disposes it.
    /// </summary>
    Task<HttpResponseMessage> GetResponse(
    List<GenericEndpoint> endpoints,
    IDictionary<string, string> query,
    OnComplete onComplete,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default);
    Task<TResponse> Get<TResponse>(
    List<GenericEndpoint> endpoints,
    IDictionary<string, string> query,
    OnComplete onComplete,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default) where TResponse : class;
    /// <summary>
    /// The parameter order differs from the other members here: the timeout comes before
    /// onComplete, and neither has a default.
    /// </summary>
    Task<byte[]> GetByteArray(
    List<GenericEndpoint> endpoints,
    uint timeoutInMilliSeconds, OnComplete onComplete,
    CancellationToken cancellationToken = default);
    Task<TResponse> Post<TRequest, TResponse>(
    List<GenericEndpoint> endpoints, TRequest request, OnComplete onComplete,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default) where TRequest : class where TResponse : class;
    Task<TResponse> Delete<TResponse>(
    List<GenericEndpoint> endpoints,
    OnComplete onComplete,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    object requestObject = null,
    uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default) where TResponse : class;

    /// <summary>
    /// The HTTP method is chosen by the caller, and the body is an untyped object.
    /// </summary>
    Task<HttpResponseMessage> Send(
    HttpMethod method,
    List<GenericEndpoint> endpoints,
    OnComplete onComplete,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    object requestObject = null,
    uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default);

    /// <summary>
    /// The body is passed as a prepared string, and the raw response is returned.
    /// </summary>
    Task<HttpResponseMessage> PostLazy(
    List<GenericEndpoint> endpoints,
    string requestString,
    OnComplete onComplete,
    IDictionary<string, string> requestHeaders = null,
    List<WebCookie> cookies = null,
    uint timeoutInMilliSeconds = IHttpClientWorker.ApiDefaultTimeoutInMilliSeconds,
    CancellationToken cancellationToken = default);
}
