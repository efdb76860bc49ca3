/*
 * Photon ping request that can also carry a dictionary of headers.
 */
namespace EUCRemoteDesktopLib.Models.Requests
{
    public class PingRequest : PhotonRequestBase
    {
        public Dictionary<string, string> Headers { get; set; }
    }
}
