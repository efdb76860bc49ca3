/*
 * Runs resource and configuration lookups as async calls that return a result object when an
 * exception is raised, rather than throwing it. GetResources goes to the broker gateway, and every
 * other method goes to the portal gateway. Each method follows the same steps: open a metric
 * scope, log the call, null-check and validate the request, await the gateway, mark the scope
 * successful and return. Any exception raised inside that try block is recorded on the scope,
 * logged with its derived error code, and wrapped in the method's own result type. The two
 * gateways, the logger and the metrics sink are set once at construction and shared by all calls.
 */
namespace EUCRemoteDesktopLib.Services.Impl
{
    using Amazon.CalmeNix;
    using Amazon.CalmeNix.Metrics;
    using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
    using EUCRemoteDesktopLib.Internal.Exceptions;
    using EUCRemoteDesktopLib.Internal.Gateways.PhotonPortal;
    using EUCRemoteDesktopLib.Internal.Telemetry;
    using EUCRemoteDesktopLib.Internal.Utils;
    using EUCRemoteDesktopLib.Models.Errors;
    using EUCRemoteDesktopLib.Models.Requests;
    using EUCRemoteDesktopLib.Models.Responses;

    internal class ResourceConfigServiceImpl : ResourceConfigService
    {
        private readonly IWorkSpacesBrokerGateway _workSpacesBrokerGateway;
        private readonly IPhotonPortalGateway _photonPortalGateway;
        private readonly ILogger _logger;
        private readonly IMetricsSink _metrics;

        /// <summary>
        /// Network error codes passed to every MetricScope except the one in GetResources, which
        /// uses the extended copy below.
        /// </summary>
        private static readonly ErrorCode[] KnownErrors =
        {
            ErrorCode.HttpClient3xxNetworkError,
            ErrorCode.HttpClient4xxNetworkError,
            ErrorCode.HttpClientSocketNetworkError,
            ErrorCode.HttpClientTimeoutError,
            ErrorCode.HttpClientUnknownNetworkError,
        };

        /// <summary>
        /// The collection expression spreads KnownErrors and appends two codes, giving a
        /// seven-entry array built once. It relies on KnownErrors being declared above it, because
        /// static field initializers run in textual order.
        /// </summary>
        private static readonly ErrorCode[] GetResourcesKnownErrors =
            [.. KnownErrors, ErrorCode.GetResourceNoResourceFound, ErrorCode.PCoIPNotSupported];

        /// <summary>
        /// Only the broker gateway is null-checked here. Metrics may be omitted, and the stored
        /// value is then handed as is to each MetricScope.
        /// </summary>
        public ResourceConfigServiceImpl(IWorkSpacesBrokerGateway workSpacesBrokerGateway, IPhotonPortalGateway photonPortalGateway, ILogger logger, IMetricsSink? metrics = null)
        {
            ThrowIf.Argument.IsNull(workSpacesBrokerGateway, nameof(workSpacesBrokerGateway));

            _workSpacesBrokerGateway = workSpacesBrokerGateway;
            _photonPortalGateway = photonPortalGateway;
            _logger = logger;
            _metrics = metrics;
        }

        public async Task<GetResourcesResult> GetResources(GetResourcesRequest request)
        {
            // The scope is created before the try so the catch can use it. The using declaration
            // disposes it when the method returns, after SetSuccess or SetException has run, on
            // either path.
            using var scope = new MetricScope(_metrics, nameof(GetResources), GetResourcesKnownErrors);

            try
            {
                // This is logged before the null check, so a call with a null request still writes
                // this line.
                _logger.Verbose($"{nameof(GetResources)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                // Validation runs inside the try, so if it throws, the caller gets an error result
                // instead of an exception.
                request.Validate();

                // The request is unpacked into separate arguments for the broker gateway, and the
                // gateway's result is returned unchanged.
                var result = await _workSpacesBrokerGateway.GetResources(
                    request.SessionId, request.AuthToken, request.AuthProvider,
                    request.Expiry, request.Username, request.EndpointUrls, request.ProxySettings);

                // This is reached only after the await completes. An exception from the gateway
                // skips it and goes to SetException instead.
                scope.SetSuccess();
                return result;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                // Only a WorkspacesClientException carries a specific code. Argument, validation
                // and any other exceptions all map to UnExpectedError.
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetResources)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                // For example, a WorkspacesClientException whose code is HttpClientTimeoutError
                // comes back as a GetResourcesResult carrying HttpClientTimeoutError and the
                // exception itself.
                return new GetResourcesResult(errorCode, e);
            }
        }

        public async Task<GetCatalogResult> GetCatalog(GetCatalogRequest request)
        {
            // The metric name is a fixed string, unlike the nameof used in GetResources, so
            // renaming this method leaves the metric name unchanged.
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetCatalog", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(GetCatalog)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The portal gateway takes the whole request. Its response is wrapped in a new
                // GetCatalogResult through the Response property, while several methods below
                // return the gateway result directly.
                var result = await _photonPortalGateway.GetCatalog(request);
                var wrapped = new GetCatalogResult() { Response = result, };

                scope.SetSuccess();
                return wrapped;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                // This uses the same mapping as GetResources: only a WorkspacesClientException
                // supplies its own code.
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetCatalog)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                // The error result is built with the code and the exception, the same pair passed
                // in every other catch block here.
                return new GetCatalogResult(errorCode, e);
            }
        }

        public async Task<GetPhotonStackResult> GetPhotonStack(GetStackRequest request)
        {
            // The portal calls use KnownErrors without the two resource-specific codes added for
            // GetResources.
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetStack", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(GetPhotonStack)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The stack response is wrapped the same way as the catalog response, using the
                // Response property.
                var result = await _photonPortalGateway.GetStack(request);
                var wrapped = new GetPhotonStackResult() { Response = result, };

                scope.SetSuccess();
                return wrapped;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetPhotonStack)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                return new GetPhotonStackResult(errorCode, e);
            }
        }

        public async Task<GetUserLogonCertificateResult> GetCertificate(GetCertificateRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetCertificate", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(GetCertificate)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The null-coalescing throw turns a null certificate into an InvalidDataException
                // inside the try. That is not a WorkspacesClientException, so the returned result
                // carries UnExpectedError and the scope records an exception instead of success.
                var result = (await _photonPortalGateway.GetCertificate(request))
                    ?? throw new InvalidDataException("Certificate is null");

                scope.SetSuccess();
                return result;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetCertificate)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                return new GetUserLogonCertificateResult(errorCode, e);
            }
        }

        public async Task<GetStorageConnectorsResponse> GetStorageConnectors(GetStorageConnectorsRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetStorageConnectors", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(GetStorageConnectors)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The gateway already returns a GetStorageConnectorsResponse, so it is returned
                // without wrapping. The catch builds the same type from an error code instead.
                var result = await _photonPortalGateway.GetStorageConnectors(request);

                scope.SetSuccess();
                return result;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetStorageConnectors)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                // Callers tell success from failure by the error code and exception in this
                // response, because no exception leaves the try.
                return new GetStorageConnectorsResponse(errorCode, e);
            }
        }

        public async Task<RegionalSettingsResponse> SetPersistedRegionalSettings(RegionalSettingsRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiPersistRegionalSettings", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(SetPersistedRegionalSettings)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The regional-settings write follows the same pattern as the lookups: a gateway
                // exception becomes a RegionalSettingsResponse with an error code.
                var result = await _photonPortalGateway.SetPersistedRegionalSettings(request);

                scope.SetSuccess();
                return result;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(SetPersistedRegionalSettings)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                // For example, a null request fails the argument check inside the try, so it ends
                // here as an error response instead of propagating.
                return new RegionalSettingsResponse(errorCode, e);
            }
        }

        public async Task<GetUserPoolClientResult> GetUserPoolClient(GetUserPoolClientRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetUserPoolClient", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(GetUserPoolClient)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The user-pool client result comes straight from the gateway without wrapping.
                var result = await _photonPortalGateway.GetUserPoolClient(request);

                scope.SetSuccess();
                return result;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetUserPoolClient)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                // A non-WorkspacesClientException, such as a validation failure, yields
                // UnExpectedError here.
                return new GetUserPoolClientResult(errorCode, e);
            }
        }

        public async Task<GetUserPoolAssignmentsResult> GetUserPoolAssignments(GetUserPoolAssignmentsRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetUserPoolAssignments", KnownErrors);

            try
            {
                _logger.Verbose($"{nameof(GetUserPoolAssignments)}({request}) called.");

                ThrowIf.Argument.IsNull(request, nameof(request));
                request.Validate();

                // The assignments result is returned as the gateway produced it, after the scope
                // is marked successful.
                var result = await _photonPortalGateway.GetUserPoolAssignments(request);

                scope.SetSuccess();
                return result;
            }
            catch (Exception e)
            {
                scope.SetException(e);
                var errorCode = e is WorkspacesClientException workspacesClientException
                    ? workspacesClientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                _logger.Error($"Error while calling {nameof(GetUserPoolAssignments)}({request}): (errorCode: {errorCode}, errorMessage: {e.Message})");

                // As in every method here, the exception is kept on the result next to its code,
                // so the original message and type stay available to the caller.
                return new GetUserPoolAssignmentsResult(errorCode, e);
            }
        }
    }
}
