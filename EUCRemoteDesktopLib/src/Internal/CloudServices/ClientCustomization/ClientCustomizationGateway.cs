/*
 * Fetches an organization's client customization with a GET to each supplied endpoint, whose path
 * is extended by the org name, sending platform, version and optional max results as query
 * parameters. An HTTP worker built from the proxy settings makes the call with a 10 s timeout. It
 * also gets a callback that hands the succeeded and failed endpoints to the fallback handler under
 * the name "DescribeClientCustomization". The reply's branding, configuration and add-ins are
 * copied into the result, and a null reply gives an empty result and a warning instead of an
 * error.
 */
using System.Net.Http;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization.GetClientCustomization;
using EUCRemoteDesktopLib.Internal.HttpWorker;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Internal.CloudServices.ClientCustomization;

internal class ClientCustomizationGateway : IClientCustomizationGateway
{
    private readonly IHttpClientWorkerFactory _httpClientWorkerFactory;
    private readonly IHttpFallbackHandler _httpFallbackHandler;
    private readonly ILogger _logger;

    public ClientCustomizationGateway(IHttpClientWorkerFactory httpClientWorkerFactory, IHttpFallbackHandler httpFallbackHandler, ILogger logger)
    {
        ThrowIf.Argument.IsNull(httpClientWorkerFactory, nameof(httpClientWorkerFactory));
        ThrowIf.Argument.IsNull(httpFallbackHandler, nameof(httpFallbackHandler));
        _httpClientWorkerFactory = httpClientWorkerFactory;
        _httpFallbackHandler = httpFallbackHandler;
        _logger = logger;
    }

    /// <summary>
    /// A blank org, platform or version throws ArgumentNullException before any request is built;
    /// maxResults may be blank and is then left out of the query.
    /// </summary>
    public async Task<GetClientCustomizationResult> GetClientCustomization(
            string orgName,
            string clientPlatform,
            string clientVersion,
            string maxResults,
            List<GenericEndpoint> endpointUrls,
            ProxySettings proxySettings)
    {
        ThrowIf.Argument.IsNullOrWhitespace(orgName, nameof(orgName));
        ThrowIf.Argument.IsNullOrWhitespace(clientPlatform, nameof(clientPlatform));
        ThrowIf.Argument.IsNullOrWhitespace(clientVersion, nameof(clientVersion));

        var request = new GetClientCustomizationRequest
        {
            OrgName = orgName,
            ClientPlatform = clientPlatform,
            ClientVersion = clientVersion,
            MaxResults = maxResults
        };

        var queryParams = BuildQuery(request);

        // TrimEnd drops every trailing slash before exactly one is added, so the bases "svc/v1"
        // and "svc/v1//" with org "acme" both become "svc/v1/acme"; each endpoint keeps its type.
        var workerEndpointsWithOrgName = endpointUrls.Select(ep => new GenericEndpoint(ep.Url.TrimEnd('/') + "/" + request.OrgName, ep.Type)).ToList();

        const uint timeoutMillis = 10000u;

        var response = await _httpClientWorkerFactory.Create(proxySettings).Get<GetClientCustomizationResponse>(
            workerEndpointsWithOrgName,
            queryParams,
            (succeedEndpoint, failedEndpoints) => { _httpFallbackHandler.Handle("DescribeClientCustomization", HttpMethod.Get, succeedEndpoint, failedEndpoints); },
            null,
            null,
            timeoutMillis
        ).ConfigureAwait(false);

        return MapToResult(response);
    }

    /// <summary>
    /// Platform and version are always present, while MaxResults is added only when non-blank, so
    /// "20" gives three entries and an empty string gives two.
    /// </summary>
    private static Dictionary<string, string> BuildQuery(GetClientCustomizationRequest request)
    {
        var query = new Dictionary<string, string>
        {
            { "ClientPlatform", request.ClientPlatform },
            { "ClientVersion", request.ClientVersion }
        };

        if (!string.IsNullOrWhiteSpace(request.MaxResults))
        {
            query.Add("MaxResults", request.MaxResults);
        }

        return query;
    }

    /// <summary>
    /// A null reply maps to a result with default properties rather than to null, so callers of
    /// GetClientCustomization get an object either way.
    /// </summary>
    private GetClientCustomizationResult? MapToResult(GetClientCustomizationResponse? response)
    {
        if (response == null)
        {
            _logger.Warning("GetClientCustomization returned a null response body.");
            return new GetClientCustomizationResult();
        }

        return new GetClientCustomizationResult
        {
            Branding = response.Branding,
            Configuration = response.Configuration,
            AddIns = response.AddIns
        };
    }
}
