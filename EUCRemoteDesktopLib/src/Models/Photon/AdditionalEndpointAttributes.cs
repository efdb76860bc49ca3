/*
 * Optional extra attributes of an endpoint; any of the three may be null.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class AdditionalEndpointAttributes
    {
        public string? RoutingPath { get; set; }
        public string? WSPConduitId { get; set; }
        public string? AuthToken { get; set; }
    }
}
