/*
 * Base of the Photon requests: it adds cookies and a CSRF token to the shared request fields and
 * exposes the first endpoint URL.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public abstract class PhotonRequestBase : RequestBase
    {
        public string Endpoint
        {
            get
            {
                // Null when the endpoint list is empty, which base validation rejects.
                return EndpointUrls.FirstOrDefault()?.Url;
            }
        }

        public List<WebCookie> Cookies { get; set; }
        public CSRFToken CSRFToken { get; set; } = null!;

        public override void Validate()
        {
            // Base validator
            base.Validate();

            // The token must exist before its name and value can be checked.
            ThrowIf.Argument.IsNull(CSRFToken, nameof(CSRFToken));
            ThrowIf.Argument.IsNullOrWhitespace(CSRFToken.TokenName, nameof(CSRFToken.TokenName));
            ThrowIf.Argument.IsNullOrWhitespace(CSRFToken.TokenValue, nameof(CSRFToken.TokenValue));
        }
    }
}
