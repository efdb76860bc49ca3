/*
 * Endpoint kinds, with explicit values 0 for legacy IPv4 and 1 for dual stack.
 */
namespace EUCRemoteDesktopLib.Models;

public enum EndpointType
{
    LEGACY_IPV4 = 0,
    DUAL_STACK_IPV6 = 1,
}
