/*
 * Holds a directory id, a domain name and an AuthBlobs string map that starts empty instead of
 * null.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerAuthProviderInfo
    {
        public string DirectoryId { get; set; }
        public string DomainName { get; set; }

        public Dictionary<string, string> AuthBlobs { get; set; } = new();
    }
}
