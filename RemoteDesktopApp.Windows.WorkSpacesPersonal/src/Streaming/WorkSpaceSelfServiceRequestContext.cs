/*
 * Bundles the resource ID, token, expiry, session context, endpoints, proxy settings and version
 * strings for one request.
 */
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Value equality of this positional record compares EndpointUrls by list reference, not by its
/// contents.
/// </summary>
internal sealed record WorkSpaceSelfServiceRequestContext(
		string ResourceId,
		string AuthToken,
		string Expiry,
		BrokerAuthenticationContext SessionContext,
		List<GenericEndpoint> EndpointUrls,
		ProxySettings ProxySettings,
		string ClientVersion,
		string PlatformVersion
		);
