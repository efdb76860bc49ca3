namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// Only populated for directory join enabled Hosted Applications.
    /// </summary>
    public class InstanceDirectoryDetails
    {
        /// <summary>
        /// The status tells whether CertificateAuthorityArn is populated.
        /// </summary>
        public string DirectoryArn { get; set; } = null!;
        public CertificateAuthorityStatus Status { get; set; }

        /// <summary>
        /// Only populated if CertificateAuthorityStatus is SUCCESS.
        /// </summary>
        public string? CertificateAuthorityArn { get; set; }
    }
}
