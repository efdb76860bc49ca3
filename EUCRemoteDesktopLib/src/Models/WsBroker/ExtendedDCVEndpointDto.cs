namespace EUCRemoteDesktopLib.Models.WsBroker
{
    /// <summary>
    /// DCV Endpoint Handshake feature by WsBroker/WarpDrive is currently in development,
    /// and will only contain a limited number of fields. However, the same endpoint
    /// can return more extended data, containing more fields. For the purpose of
    /// deserializing the server's http responses into valid C# objects, we have
    /// these 2 similar classes that differ with the only reason being the less
    /// extensive fields available for the WarpDrive responses.
    /// 
    /// As the Endpoint Handshake feature will become available, the server will
    /// start to return these extensive DCV Endpoint objects regardless and we will
    /// then be able to remove this extra class"
    /// </summary>
    public class ExtendedDCVEndpointDto
    {
        /// <summary>
        /// Every scalar here is a string, so raw values such as port "8443" or unknown enum names
        /// deserialize without error. Mapping them to ExtendedDCVEndpoint happens elsewhere.
        /// </summary>
        public string transport { get; set; }
        public string hostname { get; set; }
        public string gatewayAuthToken { get; set; }
        public string port { get; set; }
        public string gatewayType { get; set; }
        public string ipVersion { get; set; }
        public string tcpHostname { get; set; }  
        public string tcpPort { get; set; }
        public DCVAdditionalEndpointAttributes additionalEndpointAttributes { get; set; }
    }
}
