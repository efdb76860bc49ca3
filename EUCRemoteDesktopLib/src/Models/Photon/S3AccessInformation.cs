namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// S3 overrides for the user's home folder for the session.
    /// </summary>
    public class S3AccessInformation
    {
        /// <summary>
        /// Bucket for the home folder.
        /// </summary>
        public string BucketName { get; set; } = null!;

        /// <summary>
        /// Prefix for the user's home folder.
        /// </summary>
        public string KeyPrefix { get; set; } = null!;

        /// <summary>
        /// Access keys for the home folder.
        /// </summary>
        public TemporaryBELLATIACredentialModel Credentials { get; set; } = null!;
    }
}
