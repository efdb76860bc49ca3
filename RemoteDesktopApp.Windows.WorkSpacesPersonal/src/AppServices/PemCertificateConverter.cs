using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    /// <summary>
    /// Converts certificates to and from the PEM text the broker exchanges.
    /// </summary>
    internal static class PemCertificateConverter
    {
        public static string CertificateToPem(X509Certificate2 certificate) => certificate.ExportCertificatePem();

        /// <summary>
        /// Returns null for blank or unparseable text.
        /// </summary>
        public static X509Certificate2? TryPemToCertificate(string? pem)
        {
            if (string.IsNullOrWhiteSpace(pem))
                return null;
            try
            {
                return X509Certificate2.CreateFromPem(pem);
            }
            catch (CryptographicException)
            {
                return null;
            }
        }
    }
}
