/*
 * Sends a regional settings payload; validation is the base Photon check only.
 */
using EUCRemoteDesktopLib.Models.Photon;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class RegionalSettingsRequest : PhotonRequestBase
    {
        public RegionalSettingsRequestPayload Payload { get; set; } = null!;
    }
}
