/*
 * Contract for reporting an SSO session heartbeat and getting back the token and interval the
 * service returns.
 */
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO;

internal interface IEUCSSOGateway
{
    Task<ReportHeartbeatResult> ReportHeartbeat(string heartbeatSessionId, string sessionToken, List<GenericEndpoint> endpointUrls, ProxySettings proxySettings);
}
