/*
 * Single-host UDP probe of a port, bounded by a millisecond timeout.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal interface IUdpClientWorker
{
    Task<bool> CanConnectUdpAsync(string hostName, int port, int timeoutMillis);
}
