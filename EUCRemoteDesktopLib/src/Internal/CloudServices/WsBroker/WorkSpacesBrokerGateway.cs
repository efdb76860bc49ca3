using Amazon.CalmeNix;
using System.Net.Http;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetAuthInfo;
using EUCRemoteDesktopLib.Internal.HttpWorker;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Responses;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Authenticate;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetHeartbeatInfo;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetResources;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.PerformResourceAction;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.AllocateResource;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Mappers;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker
{
    /// <summary>
    /// Gateway behind IWorkSpacesBrokerGateway; every public call is async and stateless apart from
    /// the injected dependencies.
    /// </summary>
    internal class WorkSpacesBrokerGateway : IWorkSpacesBrokerGateway
    {
        /// <summary>
        /// Called once per request with that request's proxy settings, so each call gets its own
        /// worker instead of a shared one.
        /// </summary>
        private readonly IHttpClientWorkerFactory _httpClientWorkerFactory;
        /// <summary>
        /// Receives the succeeded endpoint and the failed endpoints after each request, keyed by an
        /// operation name.
        /// </summary>
        private readonly IHttpFallbackHandler _httpFallbackHandler;
        /// <summary>
        /// Converts between broker wire types and the library's models, in both directions.
        /// </summary>
        private readonly IWorkSpacesBrokerMapper  _workSpacesBrokerMapper;
        private readonly ILogger _logger;

        /// <summary>
        /// Values placed in the X-Amz-Target header; the broker selects the operation from this
        /// header and not from the URL path.
        /// </summary>
        private const string GetAuthInfoAction = "com.amazonaws.wsbrokerservice.WSBrokerService.GetAuthInfo";

        private const string AuthenticateAction = "com.amazonaws.wsbrokerservice.WSBrokerService.Authenticate";

        private const string GetHeartbeatInfoAction = "com.amazonaws.wsbrokerservice.WSBrokerService.GetHeartBeatInfo";

        /// <summary>
        /// AllocateResource and PerformResourceAction both send this same target and differ only in
        /// the body they post.
        /// </summary>
        public const string GetResourcesAction = "com.amazonaws.wsbrokerservice.WSBrokerService.GetResources";

        public const string PerformResourceActionAction =
           "com.amazonaws.wsbrokerservice.WSBrokerService.PerformResourceAction";
        
        /// <summary>
        /// Wait in seconds that AllocateResource reports when the server asks for a retry but gives
        /// no RetryTimeSeconds.
        /// </summary>
        public const int AllocateResourceDefaultRetryInSeconds = 15;

        /// <summary>
        /// Code returned by GetAuthInfo when the registration code or alias is rejected; it is
        /// mapped to a dedicated error before the generic error check.
        /// </summary>
        public const string ErrorInvalidInput = "INVALID_INPUT";
        public const string ErrorServiceUnavailable = "SERVICE_UNAVAILABLE";
        /// <summary>
        /// Polling interval in seconds given to each resource when GetResources returns no polling
        /// configuration.
        /// </summary>
        private const int DefaultPollingInterval = 300;

        /// <summary>
        /// Sent as ClientVersion in the allocation request's client input.
        /// </summary>
        private const string DCVVersion = "2.0.0.11";
        /// <summary>
        /// Version string sent in the Authenticate, GetResources, allocation and resource-action
        /// requests; GetAuthInfo sends "1.0" instead.
        /// </summary>
        private const string BrokerVersion = "2.1";
        /// <summary>
        /// Used both as a GetResources filter value and as the resource type of every
        /// PerformResourceAction request.
        /// </summary>
        private const string WorkspaceResourceType = "WORKSPACE";
        /// <summary>
        /// Substring the ping response body must contain for Ping to return true.
        /// </summary>
        private const string HealthyPingResponse = "healthy";
        /// <summary>
        /// Appended to each endpoint URL to form the health-check URL.
        /// </summary>
        private const string PingPath = "ping";

        public WorkSpacesBrokerGateway(
            IHttpClientWorkerFactory httpClientWorkerFactory,
            IHttpFallbackHandler httpFallbackHandler,
            IWorkSpacesBrokerMapper workSpacesBrokerMapper,
            ILogger logger)
        {
            // Each dependency except the logger is rejected at construction, so the methods can
            // use them without null checks.
            ThrowIf.Argument.IsNull(httpClientWorkerFactory, nameof(httpClientWorkerFactory));
            ThrowIf.Argument.IsNull(httpFallbackHandler, nameof(httpFallbackHandler));
            ThrowIf.Argument.IsNull(workSpacesBrokerMapper, nameof(workSpacesBrokerMapper));

            _httpClientWorkerFactory = httpClientWorkerFactory;
            _httpFallbackHandler = httpFallbackHandler;
            _workSpacesBrokerMapper = workSpacesBrokerMapper;
            _logger = logger;
        }

        /// <summary>
        /// Opens a session: sends the registration code or connection alias and returns the session
        /// id, organization name and the auth methods the user must complete next. The returned
        /// SessionContext is what Authenticate expects as input.
        /// </summary>
        public async Task<GetAuthInfoResult> GetAuthInfo(
            string regCode,
            RegistrationType type,
            string? prepopulateUsername,
            string productVersion,
            string platform,
            string vendorName,
            string modelNumber,
            string deviceUniqueId,
            string codeChallenge,
            List<GenericEndpoint> endpointUrls,
            ProxySettings proxySettings)
        {
            // Selects the identifier wrapper from the registration type; each wrapper carries the
            // code as a one-element array.
            WsBrokerAuthIdentifiers authIdentifiers;
            if (type == RegistrationType.ConnectionAlias)
            {
                // A connection alias is sent under WS_CONNECTION_ALIAS.
                authIdentifiers = new WsConnectionAlias { WS_CONNECTION_ALIAS = [regCode] };
            }
            else
            {
                // Every type other than ConnectionAlias is treated as a registration code.
                authIdentifiers = new WsRegistrationCode { WS_REGISTRATION_CODE = [regCode] };
            }

            // The Identifier is a new GUID on every call, so repeated GetAuthInfo calls from one
            // device never share it; DeviceUUID is the value that stays constant.
            var request = new WsBrokerGetAuthInfoRequest
            {
                Version = "1.0",
                AuthIdentifiers = authIdentifiers,
                ClientInfo =
                            new WsBrokerClientInfo
                            {
                                Name = "WorkSpaces Desktop client",
                                Version = productVersion,
                                Identifier = Guid.NewGuid().ToString(),
                                AuthCapabilities = GetAuthCapabilities(platform),
                                Platform = platform,
                                VendorName = vendorName,
                                ModelNumber = modelNumber,
                                DeviceUUID = deviceUniqueId,
                                PKCECodeChallenge = codeChallenge,
                                PrepopulatedUserName = prepopulateUsername,
                            },
            };

            // Assigned once from the Post call; a null value means the worker returned no
            // deserialized body.
            WsBrokerGetAuthInfoResponse? response = null;

            // Each call gets a new request id. It is logged and sent as x-peldatra-RequestId so one
            // client request can be matched to its server-side trace.
            var peldatraId = Guid.NewGuid().ToString();
            // The id is logged before sending, so the log line exists even if the request throws.
            _logger.Debug($"{nameof(GetAuthInfo)} Request Peldatra-id: {peldatraId}");
            // A new dictionary is built per call, so adding the target header never changes the
            // headers of another request.
            IDictionary<string, string> HttpDefaultHeaderParameters = GetWSBrokerDefaultHeaders(peldatraId);
            HttpDefaultHeaderParameters.Add("X-Amz-Target", GetAuthInfoAction);

            // Filled in by the onComplete callback and used only in the success log below; it
            // stays empty when no endpoint succeeded.
            var successEndpointUrl = "";

            // The worker is given the full endpoint list; the onComplete callback runs after the
            // attempt and passes the succeeded endpoint, which may be null, and the failed ones to
            // the fallback handler.
            response = await _httpClientWorkerFactory
                .Create(proxySettings)
                .Post<WsBrokerGetAuthInfoRequest, WsBrokerGetAuthInfoResponse>(endpointUrls, request,
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        successEndpointUrl = succeedEndpoint?.Endpoint?.Url ?? "";
                        _httpFallbackHandler.Handle(nameof(GetAuthInfo), HttpMethod.Post, succeedEndpoint,
                            failedEndpoints);
                    },
                    HttpDefaultHeaderParameters,
                    timeoutInMilliSeconds: TimeoutConstants.TimeoutRequestWaitTimeMs)
                .ConfigureAwait(false);

            // A null body becomes AuthInfoUnknown rather than a null reference further down.
            if (response == null)
            {
                _logger.Error("Response for the get auth info call is null");
                throw new WorkspacesClientException(ErrorCode.AuthInfoUnknown);
            }
            // Checked before ThrowOnError so a rejected code surfaces as AuthInfoRegCodeInvalid
            // instead of the generic error ThrowOnError would raise.
            if (response.Code == ErrorInvalidInput)
            {
                throw new WorkspacesClientException(ErrorCode.AuthInfoRegCodeInvalid);
            }

            // Raises for any other error code in the body; everything after this line handles an
            // accepted reply.
            response.ThrowOnError();

            var sessionId = response.SessionContext?.SessionId;
            var orgName = response.DomainProperties?.OrganizationName;
            var directoryId = response.DomainProperties?.DirectoryId;
            // The mapper builds the list of auth methods; its Count and Any() are used below, so
            // the mapper must return a list and not null.
            var authMethods = _workSpacesBrokerMapper.MapToAuthenticationMethods(response.AuthMethods);

            // A usable session needs all three values: a non-blank session id, at least one auth
            // method and a non-blank organization name; the directory id may be missing.
            if (string.IsNullOrWhiteSpace(sessionId) ||
                !authMethods.Any() ||
                string.IsNullOrWhiteSpace(orgName))
            {
                // Logs the values that failed, so the error shows which one was missing.
                _logger.Error(
                    $"{nameof(GetAuthInfo)} Invalid response. SessionId: {sessionId}. Org name: {orgName}. " +
                    $" AuthMethods: {authMethods.Count}");

                throw new WorkspacesClientException(ErrorCode.AuthInfoInvalidResponse);
            }

            // Null auth types are written as empty strings, e.g. methods of type A and null log as
            // "A,".
            var allAuthMethodsStr = string.Join(",", authMethods.Select(am => am.AuthType ?? ""));
            _logger.Debug(
                $"Received Http {nameof(WsBrokerGetAuthInfoResponse)}(Url: {successEndpointUrl}) with (SessionId: {sessionId}, OrgName: {orgName}, AuthMethods: [{allAuthMethodsStr}])");

            // When the reply has no SessionContext, a context holding only the validated session
            // id is built so Authenticate always receives one.
            return new GetAuthInfoResult
            {
                SessionId = sessionId,
                DirectoryId = directoryId,
                NextAuthenticationMethods = authMethods,
                OrgName = orgName,
                SessionContext = response.SessionContext == null ? new BrokerAuthenticationContext { SessionId = sessionId } : new BrokerAuthenticationContext
                {
                    SessionId = response.SessionContext.SessionId,
                    AuthProvider = response.SessionContext.AuthProvider,
                }
            };
        }

        /// <summary>
        /// Sends one authentication step for a session opened by GetAuthInfo. The result holds
        /// either a token, in SuccessDetails, or further methods still to complete, and the caller
        /// repeats the call until a token arrives.
        /// </summary>
        public async Task<AuthenticateResult> Authenticate(
            BaseAuthenticationDetails authDetails,
            BrokerAuthenticationContext sessionContext,
            List<GenericEndpoint> endpointUrls,
            ProxySettings proxySettings)
        {
            // The mapper turns the library's auth details into the broker's format; the result is
            // read with ?. below, so a null from the mapper only affects the log.
            var wsBrokerAuthDetails = _workSpacesBrokerMapper.MapToWsBrokerAuthDetails(authDetails);

            var authenticateRequest = new WsBrokerAuthenticateRequest
            {
                SessionContext = sessionContext,
                AuthDetails = wsBrokerAuthDetails,
                Version = BrokerVersion,
            };

            // Set by the Post call; null means there was no deserialized body.
            WsBrokerAuthenticateResponse? authenticateResponse = null;

            var peldatraId = Guid.NewGuid().ToString();
            // Logs the provider and session id together with the request id so one authentication
            // step can be traced.
            _logger.Debug(
                $"{nameof(Authenticate)} Request AuthProvider: {wsBrokerAuthDetails?.AuthProvider}  Session-Id: {sessionContext.SessionId} Peldatra-id: {peldatraId}");
            
            // Fresh header dictionary per call; only the target header differs from the other
            // operations.
            IDictionary<string, string> HttpDefaultHeaderParameters = GetWSBrokerDefaultHeaders(peldatraId);
            HttpDefaultHeaderParameters.Add("X-Amz-Target", AuthenticateAction);

            // Same endpoint list and fallback reporting as the other broker posts, under the name
            // Authenticate.
            authenticateResponse = await _httpClientWorkerFactory
                .Create(proxySettings)
                .Post<WsBrokerAuthenticateRequest, WsBrokerAuthenticateResponse>(endpointUrls, authenticateRequest,
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        _httpFallbackHandler.Handle(nameof(Authenticate), HttpMethod.Post, succeedEndpoint,
                            failedEndpoints);
                    },
                    HttpDefaultHeaderParameters,
                    timeoutInMilliSeconds: TimeoutConstants.TimeoutRequestWaitTimeMs)
                .ConfigureAwait(false);

            // A missing body is reported as AuthNullResponse.
            if (authenticateResponse == null)
            {
                _logger.Error("Response for the Authenticate call is null");
                throw new WorkspacesClientException(ErrorCode.AuthNullResponse);
            }

            // Any error code in the body throws here, before the token or next methods are
            // examined.
            authenticateResponse.ThrowOnError();

            var nextAuthMethods = authenticateResponse.NextAuthMethods;
            var fallbackAuthMethod = authenticateResponse.FallbackAuthMethod;
            var authProviderInfo = authenticateResponse.AuthProviderInfo;

            // A token takes priority: whenever one is present the call succeeds, even if next
            // methods are also listed, and those methods are copied into the result as well.
            if (authenticateResponse.AuthToken != null)
            {
                // Only the first auth blob's value is kept; with no blobs, or none returned,
                // AuthBlob is null. The directory id and domain come from the provider info when
                // it is present.
                return new AuthenticateResult
                {
                    SuccessDetails = new SuccessfulAuthentication
                    {
                        Value = authenticateResponse.AuthToken.Value,
                        ExpirationTimestamp = authenticateResponse.AuthToken.ExpirationTimestamp,
                        DirectoryId = authProviderInfo?.DirectoryId,
                        DomainName = authProviderInfo?.DomainName,
                        AuthBlob = authProviderInfo?.AuthBlobs?.Any() ?? false
                            ? authProviderInfo.AuthBlobs.First().Value
                            : null,
                        SessionContext =
                            _workSpacesBrokerMapper.MapToBrokerAuthenticationContext(authenticateResponse
                                .SessionContext)
                    },
                    NextAuthenticationMethods = nextAuthMethods?.Select(_workSpacesBrokerMapper.MapToAuthenticationMethod)
                        .ToList(),
                    FallbackAuthMethod =
                        _workSpacesBrokerMapper.MapToWarpDriveAuthenticationMethod(fallbackAuthMethod)
                };
            }

            // Without a token, a non-empty list of next methods is a valid intermediate step and
            // no SuccessDetails is set.
            if (nextAuthMethods != null && nextAuthMethods.Any())
            {
                return new AuthenticateResult
                {
                    NextAuthenticationMethods = nextAuthMethods
                            .Select(_workSpacesBrokerMapper.MapToAuthenticationMethod).ToList(),
                    FallbackAuthMethod =
                        _workSpacesBrokerMapper.MapToWarpDriveAuthenticationMethod(fallbackAuthMethod)
                };
            }

            // Neither a token nor next methods: this step gave nothing usable, so it fails with
            // AuthEmptyResultCode and logs the reply code.
            _logger.Error($"Authenticate failed. Result code is null or empty: {authenticateResponse.Code}");
            throw new WorkspacesClientException(ErrorCode.AuthEmptyResultCode);
        }

        /// <summary>
        /// Lists the user's streamable resources using the token from Authenticate. Every returned
        /// resource becomes a StreamableResource, and an empty list is treated as an error rather
        /// than returned.
        /// </summary>
        public async Task<GetResourcesResult> GetResources(
                string sessionId,
                string authToken,
                string? authProvider,
                string expiry,
                string? username,
                List<GenericEndpoint> endpointUrls,
                ProxySettings proxySettings
            )
        {
            // The expiry arrives as a string and is also needed as a number for the session
            // context token.
            long expiryTimeStamp = 0;
            // On failure TryParse sets expiryTimeStamp to 0; the error is only logged and the
            // request still goes out, with 0 in the context token and the raw string in
            // AuthToken.Expires.
            if(!long.TryParse(expiry, out expiryTimeStamp))
            {
                _logger.Error("Expiry converstion failed");
            }


            // The same token is sent twice: in AuthToken with the string expiry and inside
            // SessionContext with the parsed numeric expiry.
            var request = new WsBrokerGetResourcesRequest
            {
                AuthToken = new WsBrokerGetResourcesAuthToken { Expires = expiry, Value = authToken },
                SessionContext = new BrokerAuthenticationContext { SessionId = sessionId, AuthProvider = authProvider, AuthToken = new AuthToken { ExpirationTimestamp = expiryTimeStamp, Value = authToken } },
                Filters = new List<WsBrokerGetResourcesFilter>()
                {
                    new() {
                        // Two RESOURCE_TYPE filters ask for both single workspaces and workspace
                        // pools in one call.
                        FilterType = "RESOURCE_TYPE",
                        FilterValue = WorkspaceResourceType
                    },
                    new() {
                        FilterType = "RESOURCE_TYPE",
                        FilterValue = "WORKSPACE_POOL"
                    }
                },
                UserName = username,
                Version = BrokerVersion,
            };

            // Filled by the Post call; null means no deserialized body.
            WsBrokerGetResourcesResponse? response = null;
            var peldatraId = Guid.NewGuid().ToString();
            // Session id and request id are logged together to tie this listing to the session.
            _logger.Debug($"{nameof(GetResources)} Request Session-Id: {sessionId} Peldatra-id: {peldatraId}");

            // New header set per call with this operation's target.
            IDictionary<string, string> HttpDefaultHeaderParameters = GetWSBrokerDefaultHeaders(peldatraId);
            HttpDefaultHeaderParameters.Add("X-Amz-Target", GetResourcesAction);
            // Posts with fallback reporting under the GetResources name.
            response = await _httpClientWorkerFactory
                .Create(proxySettings)
                .Post<WsBrokerGetResourcesRequest, WsBrokerGetResourcesResponse>(endpointUrls, request,
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        _httpFallbackHandler.Handle(nameof(GetResources), HttpMethod.Post, succeedEndpoint,
                            failedEndpoints);
                    },
                    HttpDefaultHeaderParameters,
                    timeoutInMilliSeconds: TimeoutConstants.TimeoutRequestWaitTimeMs)
                .ConfigureAwait(false);

            // A missing body reuses the AuthNullResponse error code.
            if (response == null)
            {
                _logger.Error($"Response for the {nameof(GetResources)} call is null");
                throw new WorkspacesClientException(ErrorCode.AuthNullResponse);
            }

            
            // Summary of id and type pairs built for the debug log, e.g. "(ResourceId: r1,
            // ResourceType: WORKSPACE)"; it stays empty when no resources are returned.
            var resourceStr = "";
            if (response.Resources != null && response.Resources.Any()) {
                resourceStr = string.Join(",", response.Resources.Select(r => $"(ResourceId: {r.ResourceId}, ResourceType: {r.ResourceType})"));
            }
            
            // Logged before ThrowOnError, so whatever resource list came back is recorded even
            // when the body carries an error code.
            _logger.Debug($"Received Http GetResourcesResponse(Resources: [{resourceStr}]");

            // Only after the error check are the resources turned into models.
            response.ThrowOnError();
            // Stays empty when Resources is null, which ends in the no-resources error below.
            var streamingResources = new List<StreamableResource>();
            if (response.Resources != null)
            {
                // All resources in one reply get the same polling interval, since it comes from
                // the reply and not from each resource.
                foreach (var resource in response.Resources)
                {
                    // Starts at 300 seconds and is replaced when a polling configuration is
                    // present.
                    var polling = DefaultPollingInterval;
                    if (response.PollingConfiguration == null)
                    {
                        // Logged once per resource when the configuration is missing, so a list of
                        // three resources logs it three times.
                        _logger.Error($"Polling configuration is null, configuring resource polling default to {DefaultPollingInterval}");
                    }
                    else
                    {
                        // The server's value is taken as given, with no range check.
                        polling = response.PollingConfiguration.PollingIntervalSeconds;
                    }

                    // This initial value does not survive a failed parse: TryParse overwrites the
                    // out variable with the enum's default value, and that value is what gets
                    // logged and stored.
                    var resourceType = DcvResourceType.WORKSPACE;
                    // Case-insensitive parse, so "workspace" and "WORKSPACE" both match; a type
                    // that cannot be parsed is logged but does not drop the resource.
                    if (!Enum.TryParse<DcvResourceType>(resource.ResourceType, true, out resourceType))
                    {
                        _logger.Error($"Failed to parse ResourceType:{resource.ResourceType} returned by {nameof(GetResources)} API. fallback to {resourceType}");
                    }

                    // An unrecognised state string maps to WORKSPACE_OPERATIONAL_STATE_UNDEFINED. It is only logged as a
                    // warning, and the mapper decides what workspace state that becomes, so one
                    // odd resource does not fail the list.
                    var status = EnumExtensions.GetValueFromDescriptionWithDefault<WsBrokerOperationState>(resource.State);
                    // Unrecognised states are logged here and left to the mapper to turn into a
                    // workspace state.
                    if (status == WsBrokerOperationState.WORKSPACE_OPERATIONAL_STATE_UNDEFINED)
                    {
                        _logger.Warning($"Unknown {nameof(WsBrokerOperationState)} '{resource.State}', falling back to default");
                    }
                    var workspaceState = _workSpacesBrokerMapper.GetWorkspaceStateFromWsBrokerOperationalState(status);;
                    // The resource details and the authorized actions are passed through unchanged
                    // from the reply.
                    var streamableResource = new StreamableResource(
                        resource.ResourceId,
                        resource.ResourceDetails,
                        resourceType,
                        workspaceState,
                        resource.ActionsAuthorized,
                        polling);
                    streamingResources.Add(streamableResource);
                }
            }
           
            // Thrown both when Resources is null and when it is an empty list.
            if (!streamingResources.Any())
            {
                _logger.Error("No resources for user");
                throw new WorkspacesClientException(ErrorCode.GetResourceNoResourceFound);
            }
            // The list keeps the order in which the server returned the resources.
            return new GetResourcesResult { Response = streamingResources };
        }

        /// <summary>
        /// Asks the broker to CONNECT to one resource and returns either the connection details or
        /// a request to retry after some seconds; the caller is expected to call again after that
        /// wait when Retry is set. The SessionContext in the reply is passed back in the result for
        /// later calls.
        /// </summary>
        public async Task<AllocateResourceResult> AllocateResource(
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
                ProxySettings proxySettings
            )
        {

            // A fresh request id per attempt, so each retry of an allocation is traced separately.
            var peldatraId = Guid.NewGuid().ToString();
            _logger.Debug($"{nameof(AllocateResource)} Request Session-Id: {sessionId} Peldatra-id: {peldatraId}");

            // Uses the PerformResourceAction target; the allocation body differs from the generic
            // action request in its client input and device metadata.
            IDictionary<string, string> HttpDefaultHeaderParameters = GetWSBrokerDefaultHeaders(peldatraId);
            HttpDefaultHeaderParameters.Add("X-Amz-Target", PerformResourceActionAction);

            // The session context is passed through as given, and the resource type is sent
            // exactly as the caller supplied it.
            var request = new WsBrokerPerformResourceActionRequest
            {
                SessionContext = sessionContext,
                AuthToken = new WsBrokerPerformResourceActionAuthToken { Value = authToken, Expires = expiry },
                Action = new WsBrokerAction
                {
                    ActionType = "CONNECT",
                    ActionClientInput = new WsBrokerActionClientInputV2
                    {
                        ClientIp = "127.0.0.1",
                        ClientVersion = DCVVersion,
                        ClientMacAddress = "8C:DC:D4:41:45:AD",
                        Timezone = timezone,
                    },
                    ActionUserInput = new WsBrokerActionUserInput
                    {
                        Protocol = protocol.ToString(CultureInfo.InvariantCulture).ToUpperInvariant(),
                    }
                },
                Resource = new WsBrokerPerformResourceActionResource
                {
                    ResourceId = resourceId,
                    ResourceType = resourceType
                },
                Version = BrokerVersion,
                WSPClientMetadata = new List<KeyValuePair<string, string>>
                {
                    new("ClientDeviceId", deviceUUID)
                }
            };

            // Deserialized as the allocation response type, which carries the action result and
            // the retry values.
            var fullResponse = await _httpClientWorkerFactory
                .Create(proxySettings)
                .Post<WsBrokerPerformResourceActionRequest, WsBrokerAllocateResourceResponse>(endpointUrls, request,
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        _httpFallbackHandler.Handle(nameof(AllocateResource), HttpMethod.Post, succeedEndpoint,
                            failedEndpoints);
                    },
                    HttpDefaultHeaderParameters,
                    timeoutInMilliSeconds: TimeoutConstants.TimeoutRequestWaitTimeMs)
                .ConfigureAwait(false);

            // A missing body is reported as AuthNullResponse, the same code used by GetResources.
            if (fullResponse == null)
            {
                _logger.Error($"Response for the AllocateResource call is null");
                throw new WorkspacesClientException(ErrorCode.AuthNullResponse);
            }

            // Error codes are checked before the retry decision, so an error reply never turns
            // into a retry.
            fullResponse.ThrowOnError();

            int retryTime;
            // Throws NullReferenceException when the reply has no ActionResult; otherwise a
            // PENDING_RETRY result yields the wait time in retryTime.
            if(ShouldRetryAllocateResource(fullResponse, out retryTime))
            {
                // A retry result carries no connection details, only the flag and the wait in
                // seconds.
                return new AllocateResourceResult() { 
                    Response = new AllocateResourceResponse(retry: true, retryTime), 
                    SessionContext = fullResponse.SessionContext
                };
            }

            // Otherwise we are under the assumption both the regular code and actionResult are set to SUCCESS.
            if(fullResponse.ActionResult?.ResultType != "SUCCESS_REDIRECT")
            {
                // Any result other than SUCCESS_REDIRECT, including a null result type, ends the
                // allocation with AllocateResourceServerFailure.
                _logger.Error($"Allocate resource resulted in {fullResponse?.ActionResult?.ResultType}");
                throw new WorkspacesClientException(ErrorCode.AllocateResourceServerFailure);
            }


            // The mapper builds the connection details from the full reply, using the caller's
            // resource type.
            var response = _workSpacesBrokerMapper.MapToDcvAllocatedResourceResponse(fullResponse, resourceType);

            return new AllocateResourceResult
            {
                Response = response,
                SessionContext = fullResponse.SessionContext
            };
        }

        /// <summary>
        /// Determines if we should retry the AllocateResource operation based on the response.
        /// </summary>
        /// <param name="response">The response containing the action result type.</param>
        /// <param name="retryTime">The wait time (in seconds) before attempting the retry, if reported by the server. Otherwise we default to a preset value.</param>
        /// <returns>True if resource allocation should be retried, otherwise false.</returns>
        /// <exception cref="NullReferenceException">Thrown when ActionResult is null.</exception>
        private bool ShouldRetryAllocateResource(WsBrokerAllocateResourceResponse response, out int retryTime)
        {
            // Assigned before any exit, because an out parameter must be set on every path.
            retryTime = 0;
            if (response.ActionResult == null)
            {
                throw new NullReferenceException($"{nameof(WsBrokerAllocateResourceResponse)}.{nameof(WsBrokerAllocateResourceResponse.ActionResult)}");
            }

            // Compared exactly and case-sensitively, so only the literal "PENDING_RETRY" counts as
            // a retry.
            if (response.ActionResult.ResultType == "PENDING_RETRY")
            {
                
                // The server's wait is used when present, e.g. 30 gives a 30-second retry; when
                // absent the wait falls back to 15 seconds.
                if (response.ActionResult.ResultValues.RetryTimeSeconds != null)
                {
                    retryTime = response.ActionResult.ResultValues.RetryTimeSeconds.Value;
                }
                else
                {
                    _logger.Error($"Server did not return {nameof(response)}.{nameof(response.ActionResult)}.{nameof(response.ActionResult.ResultValues)}.{nameof(response.ActionResult.ResultValues.RetryTimeSeconds)}");
                    retryTime = AllocateResourceDefaultRetryInSeconds;
                }
                // Returns true on both branches; only the wait time differs.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches where and how often to send session heartbeats. The reply is validated strictly:
        /// a session id, an absolute endpoint URI and a positive interval are required, while a
        /// dual-stack URI is optional but must be absolute when given.
        /// </summary>
        public async Task<GetHeartbeatInfoResult> GetHeartbeatInfo(
            BrokerAuthenticationContext sessionContext,
            List<GenericEndpoint> endpointUrls,
            ProxySettings proxySettings)
        {
            // Only the session id and token from the context are sent.
            var request = new WsBrokerGetHeartbeatInfoRequest
            {
                SessionId = sessionContext.SessionId,
                AuthToken = sessionContext.AuthToken
            };

            // New request id for this call, logged with the session id.
            var peldatraId = Guid.NewGuid().ToString();
            _logger.Debug($"{nameof(GetHeartbeatInfo)} Request SessionId: {{0}} Peldatra-id: {{1}}",
                sessionContext.SessionId, peldatraId);

            // Default headers plus this operation's target.
            IDictionary<string, string> HttpDefaultHeaderParameters = GetWSBrokerDefaultHeaders(peldatraId);
            HttpDefaultHeaderParameters.Add("X-Amz-Target", GetHeartbeatInfoAction);

            // Posts with fallback reporting under the GetHeartbeatInfo name.
            var fullResponse = await _httpClientWorkerFactory
                .Create(proxySettings)
                .Post<WsBrokerGetHeartbeatInfoRequest, WsBrokerGetHeartbeatInfoResponse>(
                    endpointUrls, request,
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        _httpFallbackHandler.Handle(nameof(GetHeartbeatInfo), HttpMethod.Post, succeedEndpoint,
                            failedEndpoints);
                    },
                    HttpDefaultHeaderParameters,
                    timeoutInMilliSeconds: TimeoutConstants.TimeoutRequestWaitTimeMs)
                .ConfigureAwait(false);

            // Every failure in this method uses UnExpectedError, with a message naming what was
            // wrong.
            if (fullResponse == null)
            {
                _logger.Error($"Response for the {nameof(GetHeartbeatInfo)} call is null");
                throw new WorkspacesClientException(ErrorCode.UnExpectedError,
                    $"Response for the {nameof(GetHeartbeatInfo)} call is null");
            }

            // Error codes in the body throw before any field is checked.
            fullResponse.ThrowOnError();

            var endpointUri = fullResponse.HeartBeatEndpoint;
            var endpointDualStackUri = fullResponse.HeartBeatDualStackEndpoint;
            var sessionId = fullResponse.HeartBeatSessionId;
            // A missing heartbeat context yields 0, which the interval check below rejects.
            var intervalInSeconds = fullResponse.HeartBeatContext?.IntervalInSeconds ?? 0;

            // Blank and whitespace-only values are both treated as missing.
            if (string.IsNullOrWhiteSpace(sessionId) || string.IsNullOrWhiteSpace(endpointUri))
            {
                _logger.Error($"{nameof(GetHeartbeatInfo)} invalid response. HeartBeatSessionId: {{0}}, HeartBeatEndpoint: {{1}}",
                    sessionId, endpointUri);
                throw new WorkspacesClientException(ErrorCode.UnExpectedError,
                    $"{nameof(GetHeartbeatInfo)} invalid response. HeartBeatSessionId or HeartBeatEndpoint is null or empty");
            }

            // Zero and negative intervals are both rejected, e.g. a reply with IntervalInSeconds 0
            // fails here.
            if (intervalInSeconds <= 0)
            {
                _logger.Error($"{nameof(GetHeartbeatInfo)} invalid response. IntervalInSeconds: {{0}}", intervalInSeconds);
                throw new WorkspacesClientException(ErrorCode.UnExpectedError,
                    $"{nameof(GetHeartbeatInfo)} invalid response. IntervalInSeconds is zero or negative");
            }

            // Validate and parse the endpoint URI (Required)
            if (!Uri.TryCreate(endpointUri, UriKind.Absolute, out var endpointUriParsed))
            {
                // A relative or malformed endpoint string, e.g. "host/path", fails the
                // absolute-URI check and ends the call.
                _logger.Error($"{nameof(GetHeartbeatInfo)} invalid response. HeartBeatEndpoint is not a valid URI: {{0}}",
                    endpointUri);
                throw new WorkspacesClientException(ErrorCode.UnExpectedError,
                    $"{nameof(GetHeartbeatInfo)} invalid response. HeartBeatEndpoint is not a valid URI");
            }

            // Validate and parse the dual-stack endpoint URI (Optional)
            Uri? endpointDualStackUriParsed = null;
            // When the dual-stack value is blank, && skips TryCreate and the parsed value stays
            // null; when it is present but not absolute, the call fails.
            if (!string.IsNullOrWhiteSpace(endpointDualStackUri) &&
                !Uri.TryCreate(endpointDualStackUri, UriKind.Absolute, out endpointDualStackUriParsed))
            {
                _logger.Error(
                    $"{nameof(GetHeartbeatInfo)} invalid response. HeartBeatDualStackEndpoint is not a valid URI: {{0}}",
                    endpointDualStackUri);
                throw new WorkspacesClientException(ErrorCode.UnExpectedError,
                    $"{nameof(GetHeartbeatInfo)} invalid response. HeartBeatDualStackEndpoint is not a valid URI");
            }

            // Logs only the session id and interval, not the endpoint URIs.
            _logger.Debug(
                "Received GetHeartbeatInfoResponse. HeartBeatSessionId: {0}, IntervalInSeconds: {1}",
                sessionId,
                intervalInSeconds);

            // EndpointDualStackUri is null whenever the server sent no dual-stack endpoint.
            return new GetHeartbeatInfoResult
            {
                HeartbeatSessionId = sessionId,
                EndpointUri = endpointUriParsed,
                EndpointDualStackUri = endpointDualStackUriParsed,
                IntervalInSeconds = intervalInSeconds
            };
        }

        /// <summary>
        /// Ping service endpoint to check if service is available.
        /// </summary>
        public async Task<bool> Ping(List<GenericEndpoint> endpointUrls, ProxySettings proxySettings, uint timeoutMillis)
		{
            // Throws on a null list; an empty list is passed on to the worker.
            ThrowIf.Argument.IsNull(endpointUrls, nameof(endpointUrls));

            var pingEndpoints = endpointUrls
                .Select(e => new GenericEndpoint(e.Url.TrimEnd('/') + "/" + PingPath, e.Type))
                .ToList();

            // Plain GET with no query and no request headers, using the caller's timeout rather
            // than the shared request timeout; the fallback handler sees it as "HealthCheck".
            var response = await _httpClientWorkerFactory.Create(proxySettings)
                .GetResponse(
                    endpoints: pingEndpoints,
                    query: null,
                    requestHeaders: new Dictionary<string, string>(),
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        _httpFallbackHandler.Handle("HealthCheck", HttpMethod.Get, succeedEndpoint, failedEndpoints);
                    },
                    timeoutInMilliSeconds: timeoutMillis)
                .ConfigureAwait(false);

            // A null response counts as unhealthy rather than an error.
            if (response == null)
            {
                _logger.Debug("Ping returned null response.");
                return false;
            }

            // The whole body is read as a string before the check.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // Checked with an ordinal, case-sensitive Contains, so "Healthy" in capitals does not
            // match.
            if (content == null || !content.Contains(HealthyPingResponse))
            {
                // Logs only the content length, not the body itself.
                _logger.Debug(
                    "Ping response did not contain expected healthy indicator. Content length: {0}",
                    content?.Length ?? 0);
                return false;
            }

            return true;
		}

        /// <summary>
        /// Sends a resource action of any type with caller-supplied input, serialized as
        /// ActionUserInput, and returns the broker's raw reply once it has passed the error and
        /// result checks.
        /// </summary>
        public async Task<WsBrokerPerformResourceActionResponse> PerformResourceAction<TUserInput>(
                    PerformResourceActionType actionType,
                    TUserInput userInput,
                    string resourceId,
                    string authToken,
                    string expiry,
                    BrokerAuthenticationContext? sessionContext,
                    List<GenericEndpoint> endpointUrls,
                    ProxySettings proxySettings)
            where TUserInput : class

        {
           

            // New request id per action, logged with the action type and session id; the session
            // context may be null.
            var peldatraId = Guid.NewGuid().ToString();
            _logger.Debug(
                $"{nameof(PerformResourceAction)}-{{0}} Request Session-Id: {{1}} Peldatra-id: {{2}}",
                actionType, sessionContext?.SessionId, peldatraId);

            // Same target header as AllocateResource.
            IDictionary<string, string> HttpDefaultHeaderParameters = GetWSBrokerDefaultHeaders(peldatraId);
            HttpDefaultHeaderParameters.Add("X-Amz-Target", PerformResourceActionAction);

            // The action type's enum name is sent as ActionType, and the resource type is always
            // WORKSPACE here, whatever the resource.
            var request = new PerformResourceActionRequest<TUserInput>
            {
                SessionContext = sessionContext,
                AuthToken = new WsBrokerGetResourcesAuthToken{ Value = authToken, Expires = expiry },
                Action = new ResourceAction<TUserInput>
                {
                    ActionType = actionType.ToString(),
                    ActionUserInput = userInput,
                },
                Resource = new WsBrokerPerformResourceActionResource
                {
                    ResourceId = resourceId,
                    ResourceType = WorkspaceResourceType
                },
                Version = BrokerVersion
            };

            // The action type is turned into an operation name used only to label the fallback
            // report.
            var operation = actionType.ActionToOperation();

            // Posts with fallback reporting under that operation name.
            var fullResponse = await _httpClientWorkerFactory
                .Create(proxySettings)
                .Post<PerformResourceActionRequest<TUserInput>, WsBrokerPerformResourceActionResponse>(endpointUrls, request,
                    onComplete: (succeedEndpoint, failedEndpoints) =>
                    {
                        _httpFallbackHandler.Handle(operation, HttpMethod.Post, succeedEndpoint,
                            failedEndpoints);
                    },
                    HttpDefaultHeaderParameters,
                    timeoutInMilliSeconds: TimeoutConstants.TimeoutRequestWaitTimeMs)
                .ConfigureAwait(false);


            // A missing body becomes UnExpectedError, with the action type in the message.
            if (fullResponse == null)
            {
                _logger.Error($"Response for the {nameof(PerformResourceAction)}-{{0}} call is null",
                    actionType);
                throw new WorkspacesClientException(ErrorCode.UnExpectedError,
                    $"Response for the {nameof(PerformResourceAction)}-{actionType} call is null");
            }
            // The result type is logged before any check, so rejected results also appear in the
            // debug log.
            _logger.Debug("Received Http PerformResourceAction-{0} response with resultType: {1}",
                actionType,
                fullResponse.ActionResult?.ResultType);
            
            // Error codes first, then the result type check.
            fullResponse.ThrowOnError();
            ValidatePerformResourceActionResult(fullResponse);

            return fullResponse;
        }

        /// <summary>
        /// Accepts PENDING and SUCCESS in any letter case; a missing ActionResult or a null result
        /// type also passes, and any other value throws PerformResourceActionServerFailure.
        /// </summary>
        private void ValidatePerformResourceActionResult(WsBrokerPerformResourceActionResponse result)
        {
            if (result.ActionResult?.ResultType != null)
            {
                var resultType = result.ActionResult.ResultType.ToUpperInvariant();
                if (resultType != "PENDING" && resultType != "SUCCESS")
                {
                    _logger.Error("Perform Resource Action failed, unexpected result: {0}",
                        resultType);
                    throw new WorkspacesClientException(ErrorCode.PerformResourceActionServerFailure);
                }
            }
        }

        /// <summary>
        /// Builds the auth capabilities sent with GetAuthInfo: 3 entries on every platform, plus 6
        /// more on Windows and OSX, 9 in total.
        /// </summary>
        private List<string> GetAuthCapabilities(string platform)
        {
            var authCapabilities = new List<string>
            {
                "OAUTH",
                "TOKEN",
                "DEVICE_VIA_CERTIFICATE"
            };
            // Platform names are matched ignoring case, so "windows" and "osx" qualify too; any
            // other name gets only the base three.
            if ("Windows".Equals(platform, StringComparison.InvariantCultureIgnoreCase) ||
                "OSX".Equals(platform, StringComparison.InvariantCultureIgnoreCase))
            {
                authCapabilities.AddRange(new List<string>
                {
                    "SSO_AUTH_PROVIDER",
                    "VIRTUAL_SMART_CARD_CERTIFICATE",
                    "SAML_IAM_AUTH_PROVIDER",
                    "IDC_AUTH_PROVIDER",
                    "LOGIN_TYPE_FIXED_AUTHBLOB",
                    "BROKER_PROTOCOL_V2",
                });
            }

            return authCapabilities;
        }

        /// <summary>
        /// Builds a new header dictionary per call, so each caller can add its own target header
        /// without affecting other requests; the request id is carried in x-peldatra-RequestId.
        /// </summary>
        private static IDictionary<string, string> GetWSBrokerDefaultHeaders(string peldatraId)
        {
            return new Dictionary<string, string>
            {
                {"Accept", "application/json, text/javascript, */*"},
                {"x-peldatra-RequestId", peldatraId},
                {"Connection", "Keep-Alive"},
                {"User-Agent", "Mozilla/4.0 (compatible;MSIE 6.0)"},
                {"Cache-Control", "no-cache"}
            };
        }
    }
}
