/*
 * Runs the two device-authentication calls against the WorkSpaces broker gateway and turns each
 * outcome into a result object. Each public method opens a MetricScope, validates the request and
 * calls the gateway, then marks success. On any exception inside the try, it records the exception
 * on the scope and wraps a mapped ErrorCode in the result. GetAuthInfo also creates a PKCE
 * verifier and its S256 challenge, sends only the challenge to the broker, and hands the verifier
 * back on its result. The two static error arrays go to the two scopes and differ only in their
 * endpoint-specific codes.
 */
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Services.Impl;

/// <summary>
/// Workspaces Client API implementation for device authentication and API authentication.
/// </summary>
internal class AuthenticationServiceImpl : AuthenticationService
{
    /// <summary>
    /// Shares the five HTTP client network codes with AuthenticateKnownErrors; only the last two,
    /// for registration-code lookup, are specific to GetAuthInfo.
    /// </summary>
    private static readonly ErrorCode[] GetAuthInfoKnownErrors =
    {
        ErrorCode.HttpClient3xxNetworkError,
        ErrorCode.HttpClient4xxNetworkError,
        ErrorCode.HttpClientSocketNetworkError,
        ErrorCode.HttpClientTimeoutError,
        ErrorCode.HttpClientUnknownNetworkError,
        ErrorCode.AuthInfoRegCodeInvalid,
        ErrorCode.AuthInfoPlatformDenied
    };

    /// <summary>
    /// The same five HTTP client network codes, followed by the four authorization, device and user
    /// failure codes that belong to Authenticate.
    /// </summary>
    private static readonly ErrorCode[] AuthenticateKnownErrors =
    {
        ErrorCode.HttpClient3xxNetworkError,
        ErrorCode.HttpClient4xxNetworkError,
        ErrorCode.HttpClientSocketNetworkError,
        ErrorCode.HttpClientTimeoutError,
        ErrorCode.HttpClientUnknownNetworkError,
        ErrorCode.AuthUnauthorizedRequest,
        ErrorCode.AuthAccessDenied,
        ErrorCode.AuthDeviceAuthFailure,
        ErrorCode.AuthUserAuthFailure
    };

    private readonly IWorkSpacesBrokerGateway _workSpacesBrokerGateway;
    private readonly IPkceCodeGenerator _pkceCodeGenerator;
    private readonly ILogger _logger;
    private readonly IMetricsSink _metrics;

    /// <summary>
    /// Only the gateway and the code generator are null-checked; the logger and metrics are stored
    /// as given, and metrics is null when the caller omits it.
    /// </summary>
    public AuthenticationServiceImpl(
        IWorkSpacesBrokerGateway workSpacesBrokerGateway,
        IPkceCodeGenerator pkceCodeGenerator,
        ILogger logger,
        IMetricsSink metrics = null)
    {
        ThrowIf.Argument.IsNull(workSpacesBrokerGateway, nameof(workSpacesBrokerGateway));
        ThrowIf.Argument.IsNull(pkceCodeGenerator, nameof(pkceCodeGenerator));

        _workSpacesBrokerGateway = workSpacesBrokerGateway;
        _pkceCodeGenerator = pkceCodeGenerator;
        _logger = logger;
        _metrics = metrics;
    }

    #region IAuthenticationService

    /// <summary>
    /// Performs device authentication based on registration code.
    /// </summary>
    public async Task<GetAuthInfoResult> GetAuthInfo(GetAuthInfoRequest request)
    {
        // Disposed when the method returns, on both paths, after SetSuccess or SetException has
        // been called on it.
        using var scope = new MetricScope(_metrics, "GetAuthInfo", GetAuthInfoKnownErrors);

        GetAuthInfoResult response;
        try
        {
            _logger.Verbose($"GetAuthInfo({request}) called.");
            // The null check sits inside the try, so whatever it throws comes back as an error
            // result. The Verbose line above runs first and formats a null request as empty.
            ThrowIf.Argument.IsNull(request, nameof(request));

            request.Validate();
            // Each call generates its own verifier; only the derived S256 challenge is sent below,
            // and the verifier itself is kept for the result.
            string codeVerifier = _pkceCodeGenerator.GenerateRandomCodeVerifier();
            string codeChallenge = _pkceCodeGenerator.GenerateCodeChallenge(
                codeVerifier,
                PkceCodeGenerator.CodeChallengeMethod.S256);

            response = await _workSpacesBrokerGateway.GetAuthInfo(
                request.RegCode,
                request.RegType,
                request.PrepopulateUsername,
                request.ProductVersion,
                request.Platform,
                request.VendorName,
                request.ModelNumber,
                request.DeviceUniqueId,
                codeChallenge,
                request.EndpointUrls,
                request.ProxySettings);

            // Region is never sent to the gateway; it reaches the caller only through this
            // registration data, which is built from the request after the broker replies.
            response.RegistrationCode = new BellatiaRegistrationData(request.RegCode, request.Region, request.RegType);
            response.PkceCodeVerifier = codeVerifier;
            // Reached only when validation and the gateway call both returned without throwing.
            scope.SetSuccess();
        }
        catch (Exception e)
        {
            // Added only on failure. The request may be null here, so an empty reg code is
            // recorded in that case.
            scope.AddDimension("RegCode", request?.RegCode ?? string.Empty);
            scope.SetException(e);
            // Only WorkspacesClientException carries a specific code; any other exception is
            // reported as UnExpectedError.
            ErrorCode errorCode = (e is WorkspacesClientException workspacesClientException)
                ? workspacesClientException.ErrorCode
                : ErrorCode.UnExpectedError;
            response = new GetAuthInfoResult(errorCode, e);
            _logger.Error($"Error while calling GetAuthInfo({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");
        }

        return response;
    }

    /// <summary>
    /// Performs device authentication.
    /// </summary>
    public async Task<AuthenticateResult> Authenticate(AuthenticateRequest request)
    {
        // Same scope, validate, call and map sequence as GetAuthInfo, but it needs no PKCE values
        // and adds no RegCode dimension on failure.
        using var scope = new MetricScope(_metrics, "Authenticate", AuthenticateKnownErrors);

        AuthenticateResult response;
        try
        {
            _logger.Verbose($"Authenticate({request}) called.");
            ThrowIf.Argument.IsNull(request, nameof(request));

            request.Validate();
            response = await _workSpacesBrokerGateway.Authenticate(
                request.AuthenticationDetails,
                request.SessionContext,
                request.EndpointUrls,
                request.ProxySettings);
            scope.SetSuccess();
        }
        catch (Exception e)
        {
            scope.SetException(e);
            // The exception keeps its own code when it is a WorkspacesClientException and
            // otherwise maps to UnExpectedError; the exception itself is carried in the result.
            ErrorCode errorCode = (e is WorkspacesClientException workspacesClientException)
                ? workspacesClientException.ErrorCode
                : ErrorCode.UnExpectedError;
            response = new AuthenticateResult(errorCode, e);
            _logger.Error($"Error while calling Authenticate({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");
        }

        return response;
    }
    #endregion
}
