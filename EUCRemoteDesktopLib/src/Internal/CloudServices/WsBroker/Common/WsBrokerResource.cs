/*
 * One resource in a get-resources reply: its id, type, state, details and authorized actions. The
 * actions list starts empty rather than null.
 */
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerResource
    {
        public ResourceDetails ResourceDetails { get; set; }
        public string ResourceId { get; set; }
        public string ResourceType { get; set; }
        public string State { get; set; }
        public List<ActionsAuthorized> ActionsAuthorized { get; set; } = new();
    }
}
