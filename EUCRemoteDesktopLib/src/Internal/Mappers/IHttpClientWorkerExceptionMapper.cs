/*
 * Turns HTTP request, JSON and cancellation exceptions into WorkspacesClientException. Each mapper
 * receives the Uri involved, the HTTP one also gets the response, and the JSON one gets a method
 * string.
 */
using EUCRemoteDesktopLib.Internal.Exceptions;
using Exception = System.Exception;
using System.Net.Http;
using System.Text.Json;

namespace EUCRemoteDesktopLib.Internal.Mappers;

internal interface IHttpClientWorkerExceptionMapper
{
    WorkspacesClientException MapHttpRequestException(
        Uri uri,
        HttpResponseMessage webResponse,
        HttpRequestException e);

    WorkspacesClientException MapJsonException(
        Uri uri,
        string method,
        JsonException e);

    WorkspacesClientException MapOperationCanceledException(
        Uri uri,
        OperationCanceledException e);
}
