/*
 * Probes endpoints over UDP in turn, reporting success, elapsed milliseconds and per-endpoint
 * outcomes through the callback.
 */
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal interface IUdpClientWorkerWithFallback
{
    Task<(bool Success, int ElapsedMs)> CanConnectUdpAsync(List<GenericEndpoint> endpoints, int port, int timeoutMillis, OnTcpUdpComplete onComplete);
}
