using System.Text.Json.Serialization;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Authenticate;

/// <summary>
/// A deserialization object for when RETS calls Authenticate to WsBroker and the response is 200 OK
/// </summary>
internal class WsBrokerAuthenticateResponse : WsBrokerResponse
{
    /// <summary>
    /// Error fields come from WsBrokerResponse, so ThrowOnError can be called on this type before
    /// the token is read.
    /// </summary>
    public AuthToken? AuthToken { get; set; }
    /// <summary>
    /// NextAuthMethods is read through a custom converter factory, so its JSON form may differ from
    /// a plain array of objects.
    /// </summary>
    [JsonConverter(typeof(WsBrokerAuthMethodListConverterFactory))]
    public List<WsBrokerAuthMethod>? NextAuthMethods { get; set; }
    public WsBrokerAuthProviderInfo? AuthProviderInfo { get; set; }
    public WsBrokerWarpDriveAuthMethod? FallbackAuthMethod { get; set; }
    public BrokerAuthenticationContext? SessionContext { get; set; }
}
