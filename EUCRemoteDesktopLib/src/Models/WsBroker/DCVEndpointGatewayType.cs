/*
 * Gateway kinds, with NLB = 0 as the default.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker;

public enum DCVEndpointGatewayType
{
    NLB,
    AGA
}
