/*
 * Resource listing request keyed by a session ID, with an optional auth token, provider, expiry
 * and username.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetResourcesRequest : RequestBase
    {
        public string SessionId { get; set; } = null!;
        public string? AuthToken { get; set; }
        public string? AuthProvider { get; set; }
        public string? Expiry { get; set; }
        public string? Username { get; set; }

        public override void Validate()
        {
            base.Validate();
            // The session ID is the only requirement added to the base checks.
            ThrowIf.Argument.IsNullOrWhitespace(SessionId, nameof(SessionId));
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // The auth token, expiry and username are left out of the log parameters.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(SessionId), SessionId ?? "(null)" },
                { nameof(AuthProvider), AuthProvider ?? "(null)" }
            };
        }
    }
}
