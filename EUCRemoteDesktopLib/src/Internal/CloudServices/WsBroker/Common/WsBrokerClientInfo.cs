/*
 * Describes the client device in a get-auth-info request, including a PKCECodeChallenge and the
 * AuthCapabilities list. The list starts empty, so it serializes as an empty array when nothing is
 * added.
 */
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    [JsonSerializable(typeof(GetAuthInfo.WsBrokerGetAuthInfoRequest))]
    internal class WsBrokerClientInfo
    {
        public string Platform { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public string Identifier { get; set; }
        public string VendorName { get; set; }
        public string ModelNumber { get; set; }
        public string DeviceUUID { get; set; }
        public string PKCECodeChallenge { get; set; }
        public string PrepopulatedUserName { get; set; }
        public List<string> AuthCapabilities { get; set; } = new();
    }
}
