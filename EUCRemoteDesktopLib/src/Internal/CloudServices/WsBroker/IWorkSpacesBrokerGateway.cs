/*
 * Declares the broker calls: auth info from a registration code, authentication, listing
 * resources, allocating a resource for a protocol, heartbeat info, a ping and actions on a
 * resource. Every call takes the endpoint list and proxy settings. Calls tied to a session also
 * take the broker authentication context or an auth token with its expiry.
 */
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.PerformResourceAction;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;

internal interface IWorkSpacesBrokerGateway
{
    Task<GetAuthInfoResult> GetAuthInfo(
        string regCode,
        RegistrationType type,
        string prepopulateUsername,
        string productVersion,
        string platform,
        string vendorName,
        string modelNumber,
        string deviceUniqueId,
        string codeChallenge,
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings);

    Task<AuthenticateResult> Authenticate(
        BaseAuthenticationDetails authDetails,
        BrokerAuthenticationContext sessionContext,
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings);

    Task<GetResourcesResult> GetResources(
        string sessionId,
        string authToken,
        string authProvider,
        string expiry,
        string username,
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings);

    Task<AllocateResourceResult> AllocateResource(
        string resourceId,
        string resourceType,
        Protocols protocol,
        string timezone,
        string sessionId,
        string authToken,
        string expiry,
        string deviceUUID,
        BrokerAuthenticationContext sessionContext,
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings);

    Task<GetHeartbeatInfoResult> GetHeartbeatInfo(
       BrokerAuthenticationContext sessionContext,
       List<GenericEndpoint> endpointUrls,
       ProxySettings proxySettings);

    /// <summary>
    /// Ping is the only member here with a caller-supplied timeout, given in milliseconds.
    /// </summary>
    Task<bool> Ping(
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings,
        uint timeoutMillis);

    /// <summary>
    /// TUserInput must be a reference type and carries the input for the chosen action type,
    /// alongside the resource id and credentials.
    /// </summary>
    Task<WsBrokerPerformResourceActionResponse> PerformResourceAction<TUserInput>(
        PerformResourceActionType actionType,
        TUserInput userInput,
        string resourceId,
        string authToken,
        string expiry,
        BrokerAuthenticationContext sessionContext,
        List<GenericEndpoint> endpointUrls,
        ProxySettings proxySettings
    )
    where TUserInput : class;
}
