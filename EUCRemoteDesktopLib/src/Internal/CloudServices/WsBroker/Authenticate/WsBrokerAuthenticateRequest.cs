using System.Text.Json.Serialization;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Authenticate;

/// <summary>
/// A deserialization object for when authenticating with a Workspace Service using WsBroker
/// </summary>
internal class WsBrokerAuthenticateRequest
{
    /// <summary>
    /// The shape of AuthDetails on the wire is decided by WsBrokerAuthDetailsConverter, not by
    /// default serialization.
    /// </summary>
    public string? Version { get; set; }
    public BrokerAuthenticationContext? SessionContext { get; set; }
    [JsonConverter(typeof(WsBrokerAuthDetailsConverter))]
    public WsBrokerAuthDetails? AuthDetails { get; set; }
}
