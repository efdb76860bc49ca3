/*
 * Gateway transports, with TCP = 0 as the default.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker;

public enum DcvGatewayType
{
    TCP,
    QUIC
}
