/*
 * A marker base and two concrete identifier shapes for a get-auth-info request. Each holds one
 * list whose JSON key equals its property name, and the request's converter picks the subtype from
 * whichever key is present.
 */
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    [JsonSerializable(typeof(GetAuthInfo.WsBrokerGetAuthInfoRequest))]
    internal abstract class WsBrokerAuthIdentifiers
    {
    }

    [JsonSerializable(typeof(GetAuthInfo.WsBrokerGetAuthInfoRequest))]
    internal class WsRegistrationCode : WsBrokerAuthIdentifiers
    {
        public List<string> WS_REGISTRATION_CODE { get; set; } = new();
    }

    [JsonSerializable(typeof(GetAuthInfo.WsBrokerGetAuthInfoRequest))]
    internal class WsConnectionAlias : WsBrokerAuthIdentifiers
    {
        public List<string> WS_CONNECTION_ALIAS { get; set; } = new();
    }
}
