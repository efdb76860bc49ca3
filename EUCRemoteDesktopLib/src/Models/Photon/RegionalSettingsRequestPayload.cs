/*
 * Request body wrapping the list of regional settings to send.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class RegionalSettingsRequestPayload
    {
        public List<RegionalSetting> RegionalSettings { get; set; } = null!;
    }
}
