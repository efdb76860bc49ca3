/*
 * Reports a heartbeat for an SSO session by POSTing the session id and token as JSON to the given
 * endpoints. The call goes through an HTTP worker built from the proxy settings, with fixed
 * headers, a fresh request id and a 10 s timeout. The worker's completion callback forwards the
 * succeeded and failed endpoints to the fallback handler. A reply is accepted only when it is
 * non-null, has a non-blank session token and has a positive interval; each other case is logged
 * and thrown as a WorkspacesClientException with UnExpectedError.
 */
using System.Net.Http;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO.ReportHeartbeat;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.HttpWorker;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO;

internal class EUCSSOGateway : IEUCSSOGateway
{
    private readonly IHttpClientWorkerFactory _httpClientWorkerFactory;
    private readonly IHttpFallbackHandler _httpFallbackHandler;
    private readonly ILogger _logger;
    private const uint SSOAuthApiTimeoutInMilliSeconds = 10000; //10 Seconds

    public EUCSSOGateway(IHttpClientWorkerFactory httpClientWorkerFactory, IHttpFallbackHandler httpFallbackHandler, ILogger logger)
    {
        ThrowIf.Argument.IsNull(httpClientWorkerFactory, nameof(httpClientWorkerFactory));
        ThrowIf.Argument.IsNull(httpFallbackHandler, nameof(httpFallbackHandler));
        _httpClientWorkerFactory = httpClientWorkerFactory;
        _httpFallbackHandler = httpFallbackHandler;
        _logger = logger;
    }

    /// <summary>
    /// All four arguments are checked first, so a blank id or token, or a null list or null proxy
    /// settings, throws ArgumentNullException with no network call.
    /// </summary>
    public async Task<ReportHeartbeatResult> ReportHeartbeat(string heartbeatSessionId, string sessionToken, List<GenericEndpoint> endpointUrls, ProxySettings proxySettings)
    {
        ThrowIf.Argument.IsNullOrWhitespace(heartbeatSessionId, nameof(heartbeatSessionId));
        ThrowIf.Argument.IsNullOrWhitespace(sessionToken, nameof(sessionToken));
        ThrowIf.Argument.IsNull(endpointUrls, nameof(endpointUrls));
        ThrowIf.Argument.IsNull(proxySettings, nameof(proxySettings));

        var request = new EUCSSOReportHeartbeatRequest
        {
            SessionId = heartbeatSessionId,
            SessionToken = sessionToken
        };

        // A fresh id on every call is sent as x-peldatra-RequestId and logged, so a request can be
        // matched with its service-side record.
        var requestPeldatraId = System.Guid.NewGuid().ToString();
        _logger.Debug("ReportHeartbeat Request Peldatra-id: {0}", requestPeldatraId);

        // These go to the worker as extra request headers alongside the JSON body built from the
        // request object.
        var headers = new Dictionary<string, string>
        {
            { "Accept", "application/json, text/javascript, */*" },
            { "x-peldatra-RequestId", requestPeldatraId },
            { "Connection", "Keep-Alive" },
            { "User-Agent", "command/euc-sso-sm.report-heart-beat" },
            { "Cache-Control", "no-cache" },
            { "ContentType", "application/x-amz-json-1.1" }
        };

        var response = await _httpClientWorkerFactory.Create(proxySettings).Post<EUCSSOReportHeartbeatRequest, EUCSSOReportHeartbeatResponse>(
                endpointUrls,
                request,
                (succeedEndpoint, failedEndpoints) => { _httpFallbackHandler.Handle(nameof(ReportHeartbeat), HttpMethod.Post, succeedEndpoint, failedEndpoints); },
                headers,
                null,
                SSOAuthApiTimeoutInMilliSeconds
                ).ConfigureAwait(false);


        if (response == null)
        {
            _logger.Error("Response for the ReportHeartbeat call is null");
            throw new WorkspacesClientException(ErrorCode.UnExpectedError, "Response for the ReportHeartbeat call is null");
        }

        // The token from the reply, not the one that was sent, is what the result returns as
        // SsoAuthToken.
        var ssoAuthToken = response.SessionToken;
        if (string.IsNullOrWhiteSpace(ssoAuthToken))
        {
            _logger.Error("ReportHeartbeat invalid response. SessionToken is null or empty");
            throw new WorkspacesClientException(ErrorCode.UnExpectedError, "ReportHeartbeat invalid response. SessionToken is null or empty");
        }

        // A missing context falls back to 0 and so fails the check: an interval of 30 passes,
        // while a null context, 0 or -5 throws.
        var interval = response.HeartbeatContext?.IntervalInSeconds ?? 0;
        if (interval <= 0)
        {
            _logger.Error("ReportHeartbeat invalid response. IntervalInSeconds: {0}", interval);
            throw new WorkspacesClientException(ErrorCode.UnExpectedError, "ReportHeartbeat invalid response. IntervalInSeconds is zero or negative");
        }

        _logger.Debug("Received ReportHeartbeatResponse. IntervalInSeconds: {0}", interval);

        // Both values were validated above, so a returned result always has a positive interval
        // and a non-blank token.
        return new ReportHeartbeatResult
        {
            IntervalInSeconds = interval,
            SsoAuthToken = ssoAuthToken
        };
    }
}
