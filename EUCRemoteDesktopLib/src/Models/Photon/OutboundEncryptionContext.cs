namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// Unlike the inbound context, KeyContext here is a list of entries and not a map.
    /// </summary>
    public class OutboundEncryptionContext
    {
        public string? InlineKey { get; set; }
        public List<KeyContextEntry>? KeyContext { get; set; }

        /// <summary>
        /// ARN of the KMS key to use to encrypt.
        /// </summary>
        public string? KmsKeyArn { get; set; }
    }
}
