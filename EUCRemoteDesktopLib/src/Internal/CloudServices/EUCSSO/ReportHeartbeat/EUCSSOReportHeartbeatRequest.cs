/*
 * Body of the heartbeat POST; the attributes serialize its two properties as sessionId and
 * sessionToken.
 */
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO.ReportHeartbeat;

internal class EUCSSOReportHeartbeatRequest
{
    [JsonPropertyName("sessionId")]
    public string SessionId { get; set; }

    [JsonPropertyName("sessionToken")]
    public string SessionToken { get; set; }
}
