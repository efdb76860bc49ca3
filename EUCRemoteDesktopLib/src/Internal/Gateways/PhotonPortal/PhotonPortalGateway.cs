/*
 * Calls a portal's HTTP API on behalf of the client. Each public method logs, validates the
 * request, and builds a URI from an endpoint and a route. It then sends a GET, POST or DELETE
 * through a worker created by the factory. Most calls share ExecuteGetAsync or ExecutePostAsync,
 * which chain CreateHttpClient, BuildUri and CreateRequestHeaders, so every such request carries a
 * fresh request-id header and a composed User-Agent. The two user-pool methods build their own URI
 * and headers from the first entry of a URL list. Only Ping converts exceptions into a response
 * object; the other methods let them propagate.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.HttpWorker;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Internal.Gateways.PhotonPortal;

internal class PhotonPortalGateway : IPhotonPortalGateway
{
    private const string WindowsClientUserAgentName = "WindowsClient";
    private const string PhotonPortalRequestIdHeaderName = "photon-portal-request-id";
    private const string RefQueryParam = "ref";
    private const string StackNameQueryParam = "stackName";
    private const string UserAgentHeaderName = "User-Agent";


    private readonly Dictionary<string,string> NoCacheHeaders = new Dictionary<string, string>()
    {
        { "Cache-Control", "no-cache" },
        { "Pragma", "no-cache" }
    };
    
    private readonly IHttpClientWorkerFactory _httpClientWorkerFactory;
    private readonly ILogger _logger;

    public PhotonPortalGateway(IHttpClientWorkerFactory httpClientWorkerFactory, ILogger logger)
    {
        _httpClientWorkerFactory = httpClientWorkerFactory;
        _logger = logger;
    }

    public async Task<PingResponse> Ping(PingRequest request)
    {
        _logger.Info("Making Ping request to photon portal");
        // Validate runs before the try, so a validation failure is thrown to the caller instead of
        // becoming a PingResponse.
        request.Validate();
        try
        {
            var httpClient = CreateHttpClient(request);
            var uri = BuildUri(request.Endpoint, "/api/catalog");

            // The caller's request.Headers are merged after the request id, User-Agent and CSRF
            // token, so a caller key with the same name replaces those values.
            var headers = CreateRequestHeaders(request, request.Headers);
            // Only the status code and reason phrase are used; the response body is never read.
            var httpResponse = await httpClient.GetResponse(uri, null, headers, request.Cookies);

            return new PingResponse
            {
                StatusCode = httpResponse.StatusCode,
                ReasonPhrase = httpResponse.ReasonPhrase
            };
        }
        catch (WorkspacesClientException e)
        {
            // Library exceptions keep their own ErrorCode, while anything else below maps to
            // UnExpectedError.
            return new PingResponse(e.ErrorCode, e);
        }
        catch (Exception e)
        {
            return new PingResponse(ErrorCode.UnExpectedError, e);
        }
    }

    public async Task<List<CatalogModel>> GetCatalog(GetCatalogRequest request)
    {
        _logger.Info("Making GetCatalog request to photon portal");
        
        // A null result becomes an empty list, so this method never returns null.
        return await ExecuteGetAsync<List<CatalogModel>>(request, "/api/catalog", false) ?? new List<CatalogModel>();
    }

    public async Task<PhotonStack?> GetStack(GetStackRequest request)
    {
        _logger.Info("Making GetStack request to photon portal");
        return await ExecuteGetAsync<PhotonStack>(request, "/api/stack", false);
    }

    public async Task<UserSessionModel?> LaunchUserSession(LaunchUserSessionRequest request)
    {
        _logger.Info("Making LaunchUserSession request to photon portal");
        // For example, IsFleet true with FleetName "f1" gives "/api/fleet/f1/session"; otherwise
        // the fixed "/api/ib/session" route is used.
        var route = request.IsFleet ? $"/api/fleet/{request.FleetName}/session" : "/api/ib/session";
        
        // The session-related GETs pass true, so they add the no-cache headers; catalog, stack and
        // storage-connector GETs do not.
        return await ExecuteGetAsync<UserSessionModel>(request, route, true);
    }

    public async Task<UserSessionModel?> DescribeUserSession(DescribeUserSessionRequest request)
    {
        _logger.Info("Making DescribeUserSession request to photon portal");
        var route = $"/api/session/{request.UserSessionId}";
        return await ExecuteGetAsync<UserSessionModel>(request, route, true);
    }

    public async Task<GetSessionsModel?> GetSessions(GetSessionsRequest request)
    {
        _logger.Info("Making GetSessions request to photon portal");
        return await ExecuteGetAsync<GetSessionsModel>(request, "/api/session", true);
    }

    public async Task<EndSessionModel?> EndSession(EndSessionRequest request)
    {
        _logger.Info("Making EndSession request to photon portal");
        request.Validate();
        
        var httpClient = CreateHttpClient(request);
        var uri = BuildUri(request.Endpoint, "/api/session");
        // Only the base headers are sent here; DELETE gets no no-cache headers.
        var headers = CreateRequestHeaders(request);
        
        return await httpClient.Delete<EndSessionModel>(uri, headers, cookies: request.Cookies);
    }

    public async Task<GetUserLogonCertificateResult?> GetCertificate(GetCertificateRequest request)
    {
        _logger.Info("Making GetCertificate request to photon portal");

        return await ExecutePostAsync<GetCertificateRequestPayload,GetUserLogonCertificateResult>(request, "/api/certificate", request.Payload);
    }

    public async Task<GetStorageConnectorsResponse?> GetStorageConnectors(GetStorageConnectorsRequest request)
    {
        _logger.Info("Making GetStorageConnectors request to photon portal");
        return await ExecuteGetAsync<GetStorageConnectorsResponse>(request,
            "/api/session/storageConnectors", false);
    }

    public async Task<RegionalSettingsResponse?> SetPersistedRegionalSettings(
        RegionalSettingsRequest request)
    {
        _logger.Info("Making SetPersistedRegionalSettings request to photon portal");
        return await ExecutePostAsync<RegionalSettingsRequestPayload, RegionalSettingsResponse>(
            request, "/api/enduser/regionalSettings", request.Payload);
    }

    public async Task<GetUserPoolClientResult> GetUserPoolClient(GetUserPoolClientRequest request)
    {
        _logger.Info("Making GetUserPoolClient request to photon portal");
        request.Validate();

        // Unlike the helper path, this call sends no CSRF token or cookies. If EndpointUrls is
        // empty, endPoint is null and the Uri constructor below throws.
        var httpClient = _httpClientWorkerFactory.CreateWithoutFallback(request.ProxySettings, true);
        var endPoint = request.EndpointUrls.FirstOrDefault()?.Url;
        // Ref is escaped so reserved characters stay inside the query value, for example "a b&c"
        // becomes "a%20b%26c".
        var path = $"/ctrl/userpools/get-userpool-client?{RefQueryParam}={Uri.EscapeDataString(request.Ref)}";
        var uri = new Uri(new Uri(endPoint), path);
        var headers = new Dictionary<string, string>
        {
            { PhotonPortalRequestIdHeaderName, Guid.NewGuid().ToString() },
            { UserAgentHeaderName, BuildUserAgent(request.ClientVersion, request.ClientId, request.PlatformVersion) }
        };

        return await httpClient.Get<GetUserPoolClientResult>(uri, query: null, requestHeaders: headers);
    }

    public async Task<GetUserPoolAssignmentsResult> GetUserPoolAssignments(GetUserPoolAssignmentsRequest request)
    {
        _logger.Info("Making GetUserPoolAssignments request to photon portal");
        request.Validate();

        var httpClient = _httpClientWorkerFactory.CreateWithoutFallback(request.ProxySettings, true);
        var endPoint = request.EndpointUrls.FirstOrDefault()?.Url;
        var uri = new Uri(endPoint);

        var headers = new Dictionary<string, string>
        {
            { PhotonPortalRequestIdHeaderName, Guid.NewGuid().ToString() },
            { UserAgentHeaderName, BuildUserAgent(request.ClientVersion, request.ClientId, request.PlatformVersion) }
        };
        // The idToken header is added only when a token is present; empty strings are skipped.
        if (!string.IsNullOrEmpty(request.IdToken)) {
            headers["idToken"] = request.IdToken;
        }

        var assignmentsRoute = "/ctrl/userpools/get-assignments-for-user";
        if (!string.IsNullOrEmpty(request.StackName)) {
            assignmentsRoute = $"{assignmentsRoute}?{StackNameQueryParam}={Uri.EscapeDataString(request.StackName)}";
        }
         // The route starts with "/", so it replaces any path on the endpoint and keeps only its
         // scheme, host and port.
         var assignmentsUri = new Uri(uri, assignmentsRoute);

        // GetResponse is used instead of Get<T> so that the raw body and cookies can both be read.
        // The response is disposed in the finally block.
        var response = await httpClient.GetResponse(assignmentsUri, query: null, requestHeaders: headers, cookies: request.Cookies);
        try
        {
            // A non-success status throws here before the body is read. The finally block still
            // disposes the response.
            response.EnsureSuccessStatusCode();
            string content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            GetUserPoolAssignmentsResult assignmentsResult = new GetUserPoolAssignmentsResult();
            // Assignments are parsed only when no stack name was sent, so a stack-scoped call
            // returns cookies with the default Assignments. A null deserialization becomes an
            // empty list.
            if (string.IsNullOrEmpty(request.StackName) && !string.IsNullOrEmpty(content))
            {
                assignmentsResult.Assignments = JsonConvert.Deserialize<List<UserPoolAssignment>>(content) ?? new List<UserPoolAssignment>();
            }
            // Cookies are read for the base endpoint URI, not the assignments URI.
            assignmentsResult.Cookies = httpClient.GetCookies(uri);
            _logger.Info($"GetUserPoolAssignments: {assignmentsResult.Assignments.Count} assignment(s), {assignmentsResult.Cookies.Count} cookie(s)");

            return assignmentsResult;
        }
        finally
        {
            response?.Dispose();
        }
    }

    private async Task<TResponse> ExecuteGetAsync<TResponse>(PhotonRequestBase request, string route, bool isNoCache)
        where TResponse : class
    {
        request.Validate();
        var httpClient = CreateHttpClient(request);
        var uri = BuildUri(request.Endpoint, route);
        // NoCacheHeaders is passed as additionalHeaders, so its entries are applied last and win
        // over any earlier key with the same name.
        var noCacheHeader = isNoCache ? NoCacheHeaders : null;
        var headers = CreateRequestHeaders(request, noCacheHeader);
        
        return await httpClient.Get<TResponse>(uri, query: null, requestHeaders: headers, cookies: request.Cookies);
    }

    private async Task<TResponse> ExecutePostAsync<TPayload,TResponse>(
        PhotonRequestBase request, string route, TPayload? payload) where TPayload : class where TResponse : class
    {
        request.Validate();
        var httpClient = CreateHttpClient(request);
        var uri = BuildUri(request.Endpoint, route);
        var headers = CreateRequestHeaders(request);
        return await httpClient.Post<TPayload, TResponse>(uri, payload, headers, request.Cookies);
    }

    private IHttpClientWorker CreateHttpClient(PhotonRequestBase request)
    {
        // A new worker is made per call from the request's own proxy settings. The second argument
        // is true in every call in this class.
        return _httpClientWorkerFactory.CreateWithoutFallback(request.ProxySettings, true);
    }

    private static Uri BuildUri(string endpoint, string route)
    {
        return new Uri(new Uri(endpoint), route);
    }

    private Dictionary<string, string> CreateRequestHeaders(
        PhotonRequestBase request, Dictionary<string, string>? additionalHeaders = null)
    {
        // A new Guid is generated for each request, so retries of the same call carry different
        // ids.
        var headers = new Dictionary<string, string>
        {
            { PhotonPortalRequestIdHeaderName, Guid.NewGuid().ToString() },
            { UserAgentHeaderName, BuildUserAgent(request.ClientVersion, request.ClientId, request.PlatformVersion) }
        };
        if (request.CSRFToken != null)
        {
            // The token's name and value both come from the request, so the header name varies by
            // caller; nothing is added when the token is null.
            headers[request.CSRFToken.TokenName] = request.CSRFToken.TokenValue;
        }
        if (additionalHeaders != null)
        {
            foreach (var header in additionalHeaders)
            {
                // Indexer assignment overwrites existing keys instead of throwing on duplicates
                // the way Add would.
                headers[header.Key] = header.Value;
            }
        }

        return headers;
    }

    private string BuildUserAgent(string clientVersion, string clientId, string platformVersion)
    {
        try
        {
            // Format: <product>/<product-version> (<system-id>; <os-detail>) <extensions>
            var osDescription = Environment.OSVersion.VersionString;
            // Reports the process bitness, not the OS: a 32-bit process on 64-bit Windows reports
            // "x86".
            var arch = Environment.Is64BitProcess ? "x64" : "x86";
            
            // For example, version "5.1.0", platform "P" and id "c" in a 64-bit process give
            // "WindowsClient/5.1.0 (P; <os version string>; x64) ClientId:c".
            return $"{WindowsClientUserAgentName}/{clientVersion} ({platformVersion}; {osDescription}; {arch}) ClientId:{clientId}";
        }
        catch (Exception ex)
        {
            // Fallback to simple User-Agent if there's any issue
            _logger.Error($"Error while generating User-Agent string: {ex.ToString()}");
            // Drops the platform, OS, architecture and client id, and keeps only the product and
            // version.
            return $"{WindowsClientUserAgentName}/{clientVersion}";
        }
    }

    public static string GetClientVersion()
    {
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        return version != null ? string.Join(".", version.ToString().Split('.').Take(3)) : "0.0.0";
    }
}
