/*
 * A heartbeat-info request pairing a session id with an AuthToken.
 */
using EUCRemoteDesktopLib.Models;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetHeartbeatInfo
{
    internal class WsBrokerGetHeartbeatInfoRequest
    {
        public string SessionId { get; set; }
        public AuthToken AuthToken { get; set; }
    }
}
