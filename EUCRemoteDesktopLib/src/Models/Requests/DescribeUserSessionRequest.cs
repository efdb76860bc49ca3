/*
 * Request to describe one user session; it adds a required session ID to the base checks and to
 * the log parameters.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class DescribeUserSessionRequest : PhotonRequestBase
    {
        public string UserSessionId { get; set; } = null!;

        public override void Validate()
        {
            base.Validate();
            ThrowIf.Argument.IsNullOrWhitespace(UserSessionId, nameof(UserSessionId));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // Copies the base parameters, then adds the session ID, shown as "(null)" when unset.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(UserSessionId), UserSessionId ?? "(null)" }
            };
        }
    }
}
