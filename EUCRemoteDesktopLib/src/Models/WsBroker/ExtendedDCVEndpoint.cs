/*
 * Describes one DCV connection endpoint: transport, host, port, gateway token and type, IP
 * version, TCP fallback fields and extra attributes. It defines value equality over a subset of
 * these fields and a readable ToString.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class ExtendedDCVEndpoint
    {
        public string transport { get; set; }
        public string hostname { get; set; }
        public string gatewayAuthToken { get; set; }
        public ushort? port { get; set; }
        public DCVEndpointGatewayType gatewayType { get; set; }
        public DCVEndpointIpVersionType ipVersion { get; set; }

        public string tcpHostname { get; set; }
        public string tcpPort { get; set; }

        public DCVAdditionalEndpointAttributes additionalEndpointAttributes { get; set; }

        // equals/hashcode added so endpoints can compared to validate WarpDrive response against 
        // getConnectionFile response
        public override int GetHashCode() => System.HashCode.Combine(transport, hostname, gatewayAuthToken, port, (int)gatewayType, (int)ipVersion);
        /// <summary>
        /// Equality ignores tcpHostname, tcpPort and additionalEndpointAttributes, so two endpoints
        /// that differ only there compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Null or any other type is never equal.
            if (obj is not ExtendedDCVEndpoint other)
            {
                return false;
            }
            // The strings match case-insensitively, so "QUIC" equals "quic". Port, gateway type
            // and IP version must match exactly, and two null ports count as equal.
            return string.Equals(transport, other.transport, System.StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(hostname, other.hostname, System.StringComparison.CurrentCultureIgnoreCase)
                && string.Equals(gatewayAuthToken, other.gatewayAuthToken, System.StringComparison.CurrentCultureIgnoreCase)
                && object.Equals(port, other.port)
                && gatewayType == other.gatewayType
                && ipVersion == other.ipVersion;
        }

        /// <summary>
        /// Leaves gatewayAuthToken and the TCP fields out of the text; a null
        /// additionalEndpointAttributes renders as blank.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(hostname)}: {hostname}, {nameof(transport)}: {transport}, {nameof(port)}: {port}, {nameof(gatewayType)}: {gatewayType}, {nameof(ipVersion)}: {ipVersion}, {nameof(additionalEndpointAttributes)}: {additionalEndpointAttributes}";
        }
    }
}
