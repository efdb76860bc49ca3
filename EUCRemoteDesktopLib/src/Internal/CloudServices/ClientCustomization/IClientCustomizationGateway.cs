/*
 * Contract for fetching an organization's client customization from a list of endpoints through a
 * proxy; org, platform and version are required, and maxResults is optional.
 */
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization;

internal interface IClientCustomizationGateway
{
    Task<GetClientCustomizationResult> GetClientCustomization(
        string orgName,
        string clientPlatform,
        string clientVersion,
        string maxResults,
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings);
}
