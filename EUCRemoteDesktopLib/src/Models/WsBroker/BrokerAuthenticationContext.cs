/*
 * Groups the broker session id, auth provider and auth token that several requests and results
 * carry.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{

    public class BrokerAuthenticationContext
    {
        public string SessionId { get; set; }
        public string AuthProvider { get; set; }
        public AuthToken AuthToken { get; set; }
    }
}
