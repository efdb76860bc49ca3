/*
 * Contract for network health checks: internet reachability through an indicator URL, and TCP or
 * UDP reachability of a port on a list of endpoints, where the UDP check also reports elapsed
 * milliseconds.
 */
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal interface IHealthCheckGateway
{
    Task<bool> CheckInternetConnectivity(string internetIndicatorUrl, uint timeoutMillis, ProxySettings proxySettings);
    Task<bool> CheckTcpConnectivity(List<GenericEndpoint> endpoints, int port, int timeoutMillis);
    Task<(bool Success, int ElapsedMs)> CheckUdpConnectivity(List<GenericEndpoint> endpoints, int port, int timeoutMillis);
}
