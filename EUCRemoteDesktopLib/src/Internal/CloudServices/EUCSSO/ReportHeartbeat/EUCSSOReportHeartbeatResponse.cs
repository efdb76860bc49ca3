/*
 * Heartbeat reply holding a session token and the context with the interval in seconds; the
 * gateway checks both.
 */
using EUCRemoteDesktopLib.Internal.CloudServices.Common;

namespace EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO.ReportHeartbeat;

internal class EUCSSOReportHeartbeatResponse
{
    public string SessionToken { get; set; }
    public HeartbeatContext HeartbeatContext { get; set; }
}
