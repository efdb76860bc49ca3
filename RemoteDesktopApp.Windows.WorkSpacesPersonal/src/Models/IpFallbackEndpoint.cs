using System;
using System.Linq;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    /// <summary>
    /// Holds an IPv6 and an IPv4 address for one service, tried in preference order.
    /// </summary>
    public class IpFallbackEndpoint
    {
        public (string endpoint, EndpointAddressType addressType) Ipv4Endpoint { get; }
        public (string endpoint, EndpointAddressType addressType) Ipv6Endpoint { get; }

        public IpFallbackEndpoint(string ipv4, string ipv6)
        {
            Ipv4Endpoint = (ipv4, EndpointAddressType.LegacyIpv4);
            Ipv6Endpoint = (ipv6, EndpointAddressType.DualStackIpv6);
        }

        /// <summary>
        /// With one endpoint both slots hold the same value and type, which makes IsSingleEndpoint
        /// true.
        /// </summary>
        public IpFallbackEndpoint(string endpoint)
        {
            Ipv4Endpoint = (endpoint, EndpointAddressType.LegacyIpv4);
            Ipv6Endpoint = (endpoint, EndpointAddressType.LegacyIpv4);
        }

        /// <summary>
        /// Endpoints ordered from most-preferred to least preferred. If an endpoint is returned it should be tried and if
        /// that endpoint cannot be reached the caller should iterate down to the next endpoint in the ordered list and try again.
        /// </summary>
        public (string endpoint, EndpointAddressType addressType)[] GetOrderedEndpoints() =>
            new[] { Ipv6Endpoint, Ipv4Endpoint };

        /// <summary>
        /// Tuple equality compares both the address string and its type, so two equal strings with
        /// different types are not a single endpoint.
        /// </summary>
        public bool IsSingleEndpoint() => Ipv4Endpoint.Equals(Ipv6Endpoint);
    }
}
