/*
 * Gives a location string together with its location type.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class LocationDetails
    {
        public string Location { get; set; } = null!;
        public string LocationType { get; set; } = null!;
    }
}
