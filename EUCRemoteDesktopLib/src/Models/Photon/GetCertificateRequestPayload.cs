namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// The encryption context says how the returned certificate is encrypted. GetCertificateRequest
    /// requires ResourceArn.
    /// </summary>
    public class GetCertificateRequestPayload
    {
        /// <summary>
        /// Configuration related to encrypting the object that gets returned in the response.
        /// </summary>
        public OutboundEncryptionContext EncryptionContext { get; set; } = null!;

        /// <summary>
        /// Target Redirect Resource that we will need a certificate for.
        /// </summary>
        public string ResourceArn { get; set; } = null!;
    }
}
