namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// Object returned encrypted.
    /// </summary>
    public class EncryptedObject
    {
        /// <summary>
        /// The encrypted bytes, encoded with standard Base64.
        /// </summary>
        public string Blob { get; set; } = null!;

        /// <summary>
        /// Base64-encoded decryption key. Only populated if a client-side key was requested.
        /// </summary>
        public string? Key { get; set; }
    }
}
