/*
 * Fetches the user's broker resources as one workflow step. It reads the authentication results
 * and registration code that earlier steps left in the workflow context, resolves broker
 * endpoints, calls the resource config service, and stores the result under "GetResourcesResult"
 * for later steps. Checks run in a fixed order: endpoint resolution, API success, rejection of
 * pool-only results, then the first resource's state. Every failure path sets "LastError", records
 * a workflow error and returns a failed StepResult. The status metric is recorded for the first
 * resource before its state is checked, so it is emitted even when the step then fails on that
 * state.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;

using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    public class GetResourcesStep : IWorkflowStep
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IEndpointBuilder _endpointBuilder;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;
        private readonly IMetricsSink _metricsSink;

        public GetResourcesStep(
            IServiceFactory serviceFactory,
            IEndpointBuilder endpointBuilder,
            ISettingsService settingsService,
            ILogger logger,
            IMetricsSink metricsSink)
        {
            // Each dependency is checked at construction, so a missing one fails when the step is
            // built rather than partway through a workflow run.
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(metricsSink, nameof(metricsSink));

            _serviceFactory = serviceFactory;
            _endpointBuilder = endpointBuilder;
            _settingsService = settingsService;
            _logger = logger;
            _metricsSink = metricsSink;
        }

        /// <summary>
        /// Used as the StepName tag in every log line of this class and passed to the endpoint
        /// resolver.
        /// </summary>
        public string Name => "GetResources";

        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context, nameof(context));

            // Cancellation is checked before any context reads or network work starts.
            ct.ThrowIfCancellationRequested();

            // These three keys are read with Get and must have been set by earlier steps; only
            // "ResolvedRegionKey" is treated as optional (see ResolveEndpoints).
            var authenticateResult = context.Get<AuthenticateResult>("AuthenticateResult");
            var authInfoResult = context.Get<GetAuthInfoResult>("GetAuthInfoResult");
            var registrationCode = context.Get<string>("RegistrationCode");

            var endpointUrls = ResolveEndpoints(context, registrationCode);
            // A null list from the resolver means no broker endpoints could be built, so the step
            // fails with a Generic error that has no error code.
            if (endpointUrls == null)
            {
                const string msg = "Unable to resolve broker endpoints for GetResources";
                context.Set("LastError", msg);
                context.Set("WorkflowError",
                    new WorkflowError(WorkflowErrorCategory.Generic, null, msg));
                return StepResult.Failure("Failed");
            }

            var getResourcesResult = await CallGetResourcesAsync(
                authenticateResult, authInfoResult, endpointUrls, ct).ConfigureAwait(false);

            if (!getResourcesResult.Succeeded)
            {
                LogFailure(getResourcesResult);
                // The broker's own message is preferred; the fixed text is used only when
                // ErrorMessage is null.
                context.Set("LastError", getResourcesResult.ErrorMessage ?? "GetResources API call failed");
                WorkflowErrors.WriteForBrokerFailure(context, getResourcesResult.ErrorCode, getResourcesResult.ErrorMessage);
                return StepResult.Failure("Failed");
            }

            LogSuccess(getResourcesResult);

            // Success is logged first, so the returned resources appear in the log even when they
            // are then rejected as pool-only.
            if (ContainsOnlyWorkspacePools(getResourcesResult))
            {
                _logger.Error("[{StepName}] GetResources returned only WorkSpace Pool resource(s) — not supported by this client", Name);
                context.Set("LastError", "WorkSpace Pools are not supported in the new experience");
                // The pool error carries the resource type name as its code argument and no
                // message.
                context.Set("WorkflowError",
                    new WorkflowError(WorkflowErrorCategory.WorkspacePoolNotSupported,
                        DcvResourceType.WORKSPACE_POOL.ToString(), null));
                return StepResult.Failure("Failed");
            }

            // A null Response makes the lifted comparison false, so null and empty lists both skip
            // the state check and the step succeeds.
            if (getResourcesResult.Response?.Count > 0)
            {
                // Only the first resource is checked for metrics and blocking state; any others
                // are only logged.
                var resource = getResourcesResult.Response[0];
                EmitWorkspaceStatusMetric(resource);
                // Only the first pending action is considered, and null is passed when
                // PendingActions is null or empty; a non-null result is used as the broker error
                // code below.
                var blockingError = WorkspaceStateErrors.GetBlockingError(
                    resource.WorkspaceState,
                    resource.PendingActions?.FirstOrDefault());
                if (blockingError != null)
                {
                    _logger.Error(
                        "[{StepName}] WorkSpace {ResourceId} is not connectable — State: {State}, ErrorCode: {ErrorCode}",
                        Name, resource.ResourceId, resource.WorkspaceState, blockingError);
                    var workflowMsg = $"WorkSpace is not available for connection (state: {resource.WorkspaceState})";
                    context.Set("LastError", workflowMsg);
                    WorkflowErrors.WriteForBrokerFailure(context, blockingError, workflowMsg);
                    return StepResult.Failure("Failed");
                }
            }

            // The result is stored only after every check passes, so later steps never see a
            // rejected result.
            context.Set("GetResourcesResult", getResourcesResult);

            return StepResult.Success("Succeeded");
        }

        private List<GenericEndpoint>? ResolveEndpoints(IWorkflowContext context, string registrationCode)
        {
            // The bool from TryGet is ignored, so whatever it writes to the out variable is passed
            // to the resolver, including when the key is absent.
            context.TryGet<string>("ResolvedRegionKey", out var resolvedRegionKey);
            return BrokerEndpointResolver.Resolve(
                registrationCode, _endpointBuilder, _logger, Name, resolvedRegionKey);
        }

        private async Task<GetResourcesResult> CallGetResourcesAsync(
            AuthenticateResult authenticateResult,
            GetAuthInfoResult authInfoResult,
            List<GenericEndpoint> endpointUrls,
            CancellationToken ct)
        {
            var productVersion = BrokerEndpointResolver.GetProductVersion<GetResourcesStep>();
            // Null propagation means missing SuccessDetails or SessionContext sends null values in
            // the request rather than throwing here.
            var sessionId = authenticateResult.SuccessDetails?.SessionContext?.SessionId;
            var authToken = authenticateResult.SuccessDetails?.Value;
            // When the auth info names no provider, this fixed provider string is sent instead.
            var authProvider = authInfoResult.GetAuthProvider() ?? "WARP_DRIVE";

            // A new service instance is created for each call, bound to this step's logger.
            var resourceConfigService = _serviceFactory.CreateResourceConfigService(_logger);
            var getResourcesRequest = new GetResourcesRequest
            {
                ClientVersion = productVersion,
                EndpointUrls = endpointUrls,
                SessionId = sessionId,
                AuthToken = authToken,
                AuthProvider = authProvider,
                ProxySettings = _settingsService.GetConnectionSettings(),
            };

            _logger.Info("[{StepName}] Calling GetResources API — SessionId: {SessionId}",
                Name, sessionId);

            // The token is not passed to GetResources, so this is the last point where this step
            // itself observes cancellation.
            ct.ThrowIfCancellationRequested();
            return await resourceConfigService.GetResources(getResourcesRequest).ConfigureAwait(false);
        }

        private void LogSuccess(GetResourcesResult result)
        {
            // Count falls back to 0 when Response is null; each resource then gets its own log
            // line.
            _logger.Info("[{StepName}] GetResources succeeded — {Count} resource(s) returned",
                Name, result.Response?.Count ?? 0);

            if (result.Response != null)
            {
                foreach (var resource in result.Response)
                {
                    _logger.Info("[{StepName}]   Resource: {ResourceId} ({ResourceName}), State: {State}, Protocol: {Protocol}",
                        Name, resource.ResourceId, resource.ResourceName, resource.WorkspaceState, resource.Protocol);
                }
            }
        }

        private void LogFailure(GetResourcesResult result)
        {
            _logger.Error("[{StepName}] GetResources failed — ErrorCode: {ErrorCode}, Message: {Message}",
                Name, result.ErrorCode, result.ErrorMessage);
        }

        /// <summary>
        /// Records 0 for a healthy workspace and 1 for any other state, with the state as the
        /// "Reason" dimension; ResourceId is added only when present.
        /// </summary>
        private void EmitWorkspaceStatusMetric(StreamableResource resource)
        {
            var dimensions = new Dictionary<string, string>
            {
                ["Reason"] = resource.WorkspaceState.ToString(),
                ["ResourceType"] = resource.ResourceType.ToString(),
                ["ProtocolName"] = resource.Protocol.ToString()
            };

            if (resource.ResourceId != null)
            {
                dimensions["ResourceId"] = resource.ResourceId;
            }

            var isAvailable = resource.WorkspaceState == WorkspaceState.WORKSPACE_STATE_HEALTHY;
            _metricsSink.Record(
                "WorkSpacesStatus",
                "WorkSpacesStatusError",
                isAvailable ? 0 : 1,
                dimensions);
        }

        /// <summary>
        /// Returns true only for a non-empty list whose every entry is a pool. For example, [POOL,
        /// POOL] gives true, [POOL, other] gives false at the second entry, and a null or empty
        /// list gives false, so an empty success is not reported as pools-only.
        /// </summary>
        private static bool ContainsOnlyWorkspacePools(GetResourcesResult? result)
        {
            var resources = result?.Response;

            if (resources == null || resources.Count == 0)
            {
                return false;
            }

            foreach (var resource in resources)
            {
                if (resource.ResourceType != DcvResourceType.WORKSPACE_POOL)
                {
                    return false;
                }
            }

            return true;
        }

    }
}
