/*
 * Certificate state. ISSUED is 0, so a default value reads as issued.
 */
namespace EUCRemoteDesktopLib.Models.Photon;

public enum CertificateStatus
{
    ISSUED,
    PENDING
}
