/*
 * Lists sessions using only the base Photon fields and checks.
 */
namespace EUCRemoteDesktopLib.Models.Requests
{
    public class GetSessionsRequest : PhotonRequestBase
    {
        public GetSessionsRequest() { }
    }
}
