using System;
using System.Collections.Generic;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Models.Responses
{
    public class AllocateResourceResult : ResponseBase
    {
        /// <summary>
        /// The parameterless constructor leaves ErrorCode null, so Succeeded is true.
        /// </summary>
        public AllocateResourceResult() { }
        public AllocateResourceResult(ErrorCode errorCode, Exception exp) : base(errorCode, exp) { }

        public string Operation { get; set; }

        public AllocateResourceResponse Response { get; set; }
        public BrokerAuthenticationContext SessionContext { get; set; }
    }

    public class AllocateResourceResponse
    {
        /// <summary>
        /// Defaults to no retry and a zero wait.
        /// </summary>
        protected AllocateResourceResponse()
        {
            Retry = false;
            TimeSeconds = 0;
        }

        /// <summary>
        /// When retry is true, timeSeconds gives the wait before the next allocate attempt.
        /// </summary>
        public AllocateResourceResponse(bool retry, int timeSeconds)
        {
            Retry = retry;
            TimeSeconds = timeSeconds;
        }
        
        public bool Retry { get; }
        public int TimeSeconds { get; }
        
        /// <summary>
        /// Settable after construction, unlike Retry and TimeSeconds.
        /// </summary>
        public Protocols Protocol { get; set; }
    }

    /// <summary>
    /// When requesting to allocate a resource, the response if successful will contain the relevant details for
    /// the specified Resource Type
    /// </summary>
    public class DcvAllocatedResourceResponse : AllocateResourceResponse
    {

        /// <summary>
        /// RFC 2.5 (ResourceType) The data can only be used to open sessions to the resource if the 
        /// ResourceType is returned as DCV
        /// </summary>
        public string DcvSessionId { get; set; }

        /// <summary>
        /// RFC 3.5 Gateway connection details if one is provided
        /// </summary>
        public WsBroker.DcvGatewayConfiguration QuicGateway { get; set; }

        /// <summary>
        /// RFC 3.5 Gateway connection details if one is provided
        /// </summary>
        public WsBroker.DcvGatewayConfiguration TcpGateway { get; set; }

        /// <summary>
        /// List of DCV transport methods that can be used to establish a connection to the remote host
        /// where each connection is prioritized by the customer's configured DCV endpoint configuration
        /// </summary>
        public List<ExtendedDCVEndpoint> ExtendedDCVEndpoints { get; set; } = new List<ExtendedDCVEndpoint>();
     
        /// <summary>
        /// Modulus, Exponent and Expiry are kept as the broker's strings and are not parsed here.
        /// </summary>
        public string Modulus { get; set; }

        public string Exponent { get; set; }

        public string Expiry { get; set; }

        public LoginType LoginType { get; set; }

        public string AuthBlob { get; set; }

        public string ResourceType { get; set; }

        public string PreferredProtocol { get; set; }
    }
}
