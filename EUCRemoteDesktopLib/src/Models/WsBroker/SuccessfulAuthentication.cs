/*
 * Holds what a successful sign-in returns: a value with a numeric expiration timestamp, directory
 * and domain names, an auth blob and the session context.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    public class SuccessfulAuthentication
    {
        public string Value { get; set; }
        public long ExpirationTimestamp { get; set; }
        public string DirectoryId { get; set; }
        public string DomainName { get; set; }
        public string AuthBlob { get; set; }
        public BrokerAuthenticationContext SessionContext { get; set; }
    }
}
