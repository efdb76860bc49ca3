/*
 * Describes one DCV endpoint, with its transport, host, ports, gateway and IP version, and formats
 * it for logs.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class ExtendedDcvEndpoint
    {
        /// <summary>
        /// The types are nullable, so despite the null! initialisers these three start as null and
        /// may stay null.
        /// </summary>
        public string? Transport { get; set; } = null!;
        public string? Hostname { get; set; } = null!;
        public string? GatewayAuthToken { get; set; } = null!;
        public string? Port { get; set; }
        public string? TcpHostname { get; set; }
        public string? TcpPort { get; set; }
        public string? GatewayType { get; set; }
        public string? IpVersion { get; set; }
        public AdditionalEndpointAttributes? AdditionalEndpointAttributes { get; set; }

        /// <summary>
        /// GatewayAuthToken, TcpHostname, TcpPort and the AuthToken attribute are left out; only a
        /// non-empty routing path or conduit ID is added, each followed by ", ".
        /// </summary>
        public override string ToString()
        {
            string featureResponse = "";

            if (AdditionalEndpointAttributes != null)
            {
                if (!string.IsNullOrEmpty(AdditionalEndpointAttributes.RoutingPath))
                {
                    featureResponse += $"routingPath:{AdditionalEndpointAttributes.RoutingPath}, ";
                }
                if (!string.IsNullOrEmpty(AdditionalEndpointAttributes.WSPConduitId))
                {
                    featureResponse += $"WSPConduitId:{AdditionalEndpointAttributes.WSPConduitId}, ";
                }
            }

            // With no attributes set the last part reads "[  ]"; with only a routing path r it
            // reads "[ routingPath:r,  ]".
            return $"{nameof(Hostname)}: {Hostname}, {nameof(Transport)}: {Transport}, {nameof(Port)}: {Port}, {nameof(GatewayType)}: {GatewayType}, {nameof(IpVersion)}: {IpVersion}, {nameof(AdditionalEndpointAttributes)}: [ {featureResponse} ]";
        }
    }
}
