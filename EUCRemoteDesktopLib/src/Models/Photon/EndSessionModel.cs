/*
 * Result of ending a session: the URL to redirect to.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class EndSessionModel
    {
        public string RedirectUrl { get; set; } = null!;
    }
}
