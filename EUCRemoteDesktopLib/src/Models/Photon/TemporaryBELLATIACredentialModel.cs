/*
 * Holds a temporary access key ID, secret key and session token with their expiration timestamp.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class TemporaryBELLATIACredentialModel
    {
        public long ExpirationTimestamp { get; set; }
        public string SecretAccessKey {  get; set; } = null!;
        public string AccessKeyId {  get; set; } = null!;
        public string SessionToken {  get; set; } = null!;
    }
}
