/*
 * Holds a connection's web socket URL, DCV auth token and session ID, and can render them as JSON
 * with the token blanked for logging.
 */
using EUCRemoteDesktopLib.Internal.Utils;

namespace EUCRemoteDesktopLib.Models.Photon
{
    public class ConnectionInformation
    {
        public string WebSocketUrl { get; set; } = null!;
        public string DcvConnectionAuthToken { get; set; } = null!;
        public string SessionId { get; set; } = null!;

        public string ToLoggableString()
        {
            try
            {
                // The serialize and deserialize round trip gives a separate object, so blanking
                // its token leaves this instance unchanged.
                ConnectionInformation cloned = JsonConvert.Deserialize<ConnectionInformation>(JsonConvert.Serialize(this))!;
                if (cloned.DcvConnectionAuthToken != null)
                {
                    cloned.DcvConnectionAuthToken = "";
                }

                return JsonConvert.Serialize(cloned);
            }
            catch (Exception)
            {
                // Any failure returns this fixed placeholder instead of throwing.
                return $"<{nameof(ConnectionInformation)}.ToString Failed>";
            }
        }
    }
}
