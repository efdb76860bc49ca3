/*
 * Single-host TCP probe of a port, bounded by a millisecond timeout.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal interface ITcpClientWorker
{
    Task<bool> CanConnectTcpAsync(string hostName, int port, int timeoutMillis);
}
