/*
 * The get-resources reply: a polling interval, an optional session context and the resource list,
 * which starts empty when the field is missing.
 */
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetResources
{
    internal class WsBrokerGetResourcesResponse : WsBrokerResponse
    {
        public WsBrokerPollingConfiguration PollingConfiguration { get; set; }
        public BrokerAuthenticationContext? SessionContext { get; set; }
        public List<WsBrokerResource> Resources { get; set; } = new();
    }
}
