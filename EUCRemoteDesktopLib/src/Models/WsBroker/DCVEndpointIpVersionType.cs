/*
 * Endpoint IP versions, with IPv4 = 0 as the default.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker;

public enum DCVEndpointIpVersionType
{
    IPv4,
    IPv6
}
