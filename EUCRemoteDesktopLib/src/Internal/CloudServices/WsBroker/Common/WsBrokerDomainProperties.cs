/*
 * Organization name and directory id, read from a get-auth-info response's DomainProperties.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerDomainProperties
    {
        public string OrganizationName { get; set; }
        public string DirectoryId { get; set; }
    }
}
