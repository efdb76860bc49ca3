namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// The certificate and its private key both arrive encrypted. The expiry is in epoch
    /// milliseconds.
    /// </summary>
    public class CertificateInfo
    {
        /// <summary>
        /// Encrypted certificate.
        /// </summary>
        public EncryptedObject Certificate { get; set; } = null!;

        /// <summary>
        /// Encrypted private key.
        /// </summary>
        public EncryptedObject PrivateKey { get; set; } = null!;

        public string CertificateArn { get; set; } = null!;

        /// <summary>
        /// Expiry date of the certificate in milliseconds since Epoch.
        /// </summary>
        public long CertificateExpiryEpochMilli { get; set; }
    }
}
