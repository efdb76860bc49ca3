/*
 * Completion callback shared by the TCP and UDP fallback workers; the UDP worker passes the
 * endpoint that succeeded, or null with 0, plus each failed endpoint with its own elapsed time.
 */
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal delegate void OnTcpUdpComplete(
    GenericEndpoint? succeededEndpoint,
    long elapsedMilliseconds,
    List<(GenericEndpoint Endpoint, long ElapsedMilliseconds)> failedEndpoints);

internal interface ITcpClientWorkerWithFallback
{
    Task<bool> CanConnectTcpAsync(List<GenericEndpoint> endpoints, int port, int timeoutMillis, OnTcpUdpComplete onComplete);
}
