/*
 * Identifies a stack by its ARN and the URL to redirect to.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class PhotonStack
    {
        public string Arn { get; set; } = null!;
        public string RedirectUrl { get; set; } = null!;
    }
}
