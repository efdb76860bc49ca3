/*
 * A public key given as modulus and exponent strings, with lowercase JSON-facing names.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerDestinationEncryptionPublicKey
    {
        public string modulus { get; set; }
        public string exponent { get; set; }
    }
}
