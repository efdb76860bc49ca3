/*
 * Status values 0 to 2. ENABLED is the default value.
 */
namespace EUCRemoteDesktopLib.Models.Photon;

public enum CertificateAuthorityStatus
{
    ENABLED,
    ENABLED_NO_DIRECTORY_LOGIN_FALLBACK,
    DISABLED
}
