/*
 * The get-auth-info reply: session context, domain properties, version, and AuthMethods. The list
 * converter factory fills AuthMethods with the subtype chosen for each element, and the list
 * starts empty.
 */
#nullable enable
using System.Text.Json;
using System.Text.Json.Serialization;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetAuthInfo
{
    internal class WsBrokerGetAuthInfoResponse : WsBrokerResponse
    {
        public BrokerAuthenticationContext? SessionContext { get; set; }

        public WsBrokerDomainProperties DomainProperties { get; set; }
        
        public string Version { get; set; }
        
        [JsonConverter(typeof(WsBrokerAuthMethodListConverterFactory))]
        public List<WsBrokerAuthMethod> AuthMethods { get; set; } = new();
    }
}
