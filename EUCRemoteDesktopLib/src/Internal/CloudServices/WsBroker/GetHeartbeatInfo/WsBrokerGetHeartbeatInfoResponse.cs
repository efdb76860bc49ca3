/*
 * The heartbeat-info reply: an optional session context, plain and dual-stack heartbeat endpoints,
 * a heartbeat session id and a heartbeat context. Only SessionContext is marked nullable.
 */
#nullable enable
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Internal.CloudServices.Common;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetHeartbeatInfo
{
    internal class WsBrokerGetHeartbeatInfoResponse : WsBrokerResponse
    {
        public BrokerAuthenticationContext? SessionContext { get; set; }
        public string HeartBeatEndpoint { get; set; }
        public string HeartBeatDualStackEndpoint { get; set; }
        public string HeartBeatSessionId { get; set; }
        public HeartbeatContext HeartBeatContext { get; set; }
    }
}
