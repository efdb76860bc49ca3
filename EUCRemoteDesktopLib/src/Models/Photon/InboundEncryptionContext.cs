namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// Cannot provide both inlineKey and keyContext. To mix and match, just
    /// decrypt each one individually.
    /// </summary>
    public class InboundEncryptionContext
    {
        /// <summary>
        /// Base64-encoded 256-bit AES key.
        /// </summary>
        public string? InlineKey { get; set; }

        /// <summary>
        /// Base64-encoded map of key-values populated in the Encryption Context of the request.
        /// </summary>
        public Dictionary<string, string>? KeyContext { get; set; }

        /// <summary>
        /// ARN of a KMS key with which to encrypt.
        /// </summary>
        public string? KmsKeyArn { get; set; }
    }
}
