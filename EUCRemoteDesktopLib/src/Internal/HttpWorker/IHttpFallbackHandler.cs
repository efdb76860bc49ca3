/*
 * Takes an operation name, an HTTP method and the succeeded and failed endpoints, and returns an
 * unnamed string and long pair.
 */
using System.Net.Http;
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.HttpWorker;

internal interface IHttpFallbackHandler
{
    (string, long) Handle(
        string operation,
        HttpMethod method,
        ExecutedEndpoint successEndpoint,
        List<ExecutedEndpoint> failedEndpoints
    );
}
