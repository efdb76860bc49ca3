using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    /// <summary>
    /// Deriving from RequestBase means no CSRF token is needed. Both the heartbeat id and the
    /// session token must be non-blank.
    /// </summary>
    public class ReportHeartbeatRequest : RequestBase
    {
        /// <summary>
        /// Client's session ID from GetHeartbeatInfo.
        /// </summary>
        public string HeartbeatSessionId { get; set; } = null!;

        /// <summary>
        /// Session token from GetResources (for authentication).
        /// </summary>
        public string SessionToken { get; set; } = null!;

        public override void Validate()
        {
            // Base Request validator - don't call PhotonRequestBase.Validate() as we don't use Endpoint
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(HeartbeatSessionId, nameof(HeartbeatSessionId));
            ThrowIf.Argument.IsNullOrWhitespace(SessionToken, nameof(SessionToken));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // SessionToken is a credential, so only HeartbeatSessionId is logged.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(HeartbeatSessionId), HeartbeatSessionId ?? "(null)" }
            };
        }
    }
}
