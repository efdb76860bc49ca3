/*
 * Turns exceptions raised during HTTP calls into the library's client exception types, each tagged
 * with an ErrorCode and, for network failures, an HTTP or socket error code. HTTP failures are
 * sorted by the response's status class and socket failures by the inner SocketException, while
 * deserialization failures and cancellations each get one fixed code.
 */
namespace EUCRemoteDesktopLib.Internal.Mappers
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Text.Json;
    using global::EUCRemoteDesktopLib.Internal.Exceptions;
    using global::EUCRemoteDesktopLib.Models.Errors;

    internal class HttpClientWorkerExceptionMapper : IHttpClientWorkerExceptionMapper
    {
        public WorkspacesClientException MapHttpRequestException(Uri uri, HttpResponseMessage webResponse, HttpRequestException e)
        {
            // With no response the status becomes -1, which fails every range check below; for
            // example, a 404 response yields the 4xx code, while a refused connection with no
            // response goes on to the socket check.
            int statusCode = (int)(webResponse?.StatusCode ?? (HttpStatusCode)(-1));

            // 3xx Network Error
            if (statusCode >= 300 && statusCode <= 399)
            {
                return new WorkspacesClientNetworkException(e, ErrorCode.HttpClient3xxNetworkError, new HttpErrorCode(statusCode));
            }

            // 4xx Network Error
            if (statusCode >= 400 && statusCode <= 499)
            {
                return new WorkspacesClientNetworkException(e, ErrorCode.HttpClient4xxNetworkError, new HttpErrorCode(statusCode));
            }

            // 5xx Network Error
            if (statusCode >= 500 && statusCode <= 599)
            {
                return new WorkspacesClientNetworkException(e, ErrorCode.HttpClient5xxNetworkError, new HttpErrorCode(statusCode));
            }

            // Socket Network Error
            if (e.InnerException != null && e.InnerException is SocketException se)
            {
                // Reached only when the status is outside 300–599, such as -1 or a 2xx, so a
                // socket cause never overrides a real error status.
                return new WorkspacesClientNetworkException(e, ErrorCode.HttpClientSocketNetworkError, new SocketErrorCode(se.ErrorCode));
            }

            // Default Network Error
            return new WorkspacesClientNetworkException(e, ErrorCode.HttpClientUnknownNetworkError, new HttpErrorCode(statusCode));
        }

        public WorkspacesClientException MapJsonException(Uri uri, string method, JsonException e)
        {
            return new WorkspacesClientException(e, ErrorCode.HttpClientJsonSerializationError);
        }

        /// <summary>
        /// Any cancellation, whether a timeout or a caller's token, is reported as a timeout with
        /// -1 as its HTTP code.
        /// </summary>
        public WorkspacesClientException MapOperationCanceledException(Uri uri, OperationCanceledException e)
        {
            // HttpErrorCode(-1)  <-- when there is no http response.
            return new WorkspacesClientNetworkException(e, ErrorCode.HttpClientTimeoutError, new HttpErrorCode(-1));
        }
    }
}
