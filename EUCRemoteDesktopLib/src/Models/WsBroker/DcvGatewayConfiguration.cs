/*
 * Describes a DCV gateway that cannot change after construction. Type, host, port, path and token
 * are fixed by the constructor and exposed read-only, and the port is kept as a string.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class DcvGatewayConfiguration
    {
        public DcvGatewayConfiguration(DcvGatewayType gatewayType, string host, string port, string path, string gatewayToken)
        {
            GatewayType = gatewayType;
            Host = host;
            Port = port;
            Path = path;
            GatewayToken = gatewayToken;
        }

        public DcvGatewayType GatewayType { get; }
        public string Host { get; }
        public string Port { get; }
        public string Path { get; }
        public string GatewayToken { get; }
    }
}
