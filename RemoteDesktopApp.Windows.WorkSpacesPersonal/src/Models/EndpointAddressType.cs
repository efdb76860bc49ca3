using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

/// <summary>
/// Form of the streaming endpoint address; both use port 8443.
/// </summary>
public enum EndpointAddressType
{
    LegacyIpv4,    // IPv4 address, <hostedzone>:8443
    DualStackIpv6  // IPv6 address, [address]:8443
}
