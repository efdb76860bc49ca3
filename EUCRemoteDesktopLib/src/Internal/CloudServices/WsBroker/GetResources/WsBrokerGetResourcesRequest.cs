/*
 * The get-resources request: version, user name, an optional session context, a token given as
 * Value and Expires strings, and filter pairs.
 */
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetResources
{
    internal class WsBrokerGetResourcesRequest
    {
        public string Version { get; set; }
        public string UserName { get; set; }
        public BrokerAuthenticationContext? SessionContext { get; set; }
        public WsBrokerGetResourcesAuthToken AuthToken { get; set; }
        /// <summary>
        /// Starts empty, so an unfiltered request serializes an empty Filters array instead of
        /// null.
        /// </summary>
        public List<WsBrokerGetResourcesFilter> Filters { get; set; } = new();
    }

    internal class WsBrokerGetResourcesAuthToken
    {
        public string Value { get; set; }
        public string Expires { get; set; }
    }

    internal class WsBrokerGetResourcesFilter
    {
        public string FilterType { get; set; }
        public string FilterValue { get; set; }
    }
}
