using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Workflow step that calls the AllocateResource API to start a WorkSpace
    /// and obtain a DCV session ID, sending connection status messages
    /// to the UI layer while it runs.
    ///
    /// Reads from context: AuthenticateResult, GetResourcesResult, RegistrationCode, SessionContext.
    /// Sets in context: AllocateResourceResult.
    /// Returns Success("Succeeded") on success, Failure("Failed") on failure,
    /// or "Cancel" when the user cancels the connection.
    /// </summary>
    public class AllocateResourceStep : IWorkflowStep
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IEndpointBuilder _endpointBuilder;
        private readonly IMessenger _messenger;
        private readonly IWorkSpacesMainRouter _router;
        private readonly ISettingsService _settingsService;
        private readonly IDeviceIdentity _deviceIdentity;
        private readonly ILogger _logger;

        public AllocateResourceStep(
            IServiceFactory serviceFactory,
            IEndpointBuilder endpointBuilder,
            IMessenger messenger,
            IWorkSpacesMainRouter router,
            ISettingsService settingsService,
            IDeviceIdentity deviceIdentity,
            ILogger logger)
        {
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
            ThrowIf.Argument.IsNull(messenger, nameof(messenger));
            ThrowIf.Argument.IsNull(router, nameof(router));
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(deviceIdentity, nameof(deviceIdentity));
            ThrowIf.Argument.IsNull(logger, nameof(logger));

            _serviceFactory = serviceFactory;
            _endpointBuilder = endpointBuilder;
            _messenger = messenger;
            _router = router;
            _settingsService = settingsService;
            _deviceIdentity = deviceIdentity;
            _logger = logger;
        }

        /// <inheritdoc />
        public string Name => "PerformResourceAction";

        /// <inheritdoc />
        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context, nameof(context));
            ct.ThrowIfCancellationRequested();

            // Owned by this step and disposed in the finally block; the progress window receives
            // it so the user can cancel the allocation call that follows.
            var userCancelCts = new CancellationTokenSource();

            try
            {
                // 1. Show the connection progress window before calling broker APIs so the user sees
                //    immediate feedback even on slower DNS / broker latency.
                _router.ShowConnectionProgress(userCancelCts);

                // 2. Read required context values
                var authenticateResult = context.Get<AuthenticateResult>("AuthenticateResult");
                var getResourcesResult = context.Get<GetResourcesResult>("GetResourcesResult");
                var registrationCode = context.Get<string>("RegistrationCode");

                // 3. Resolve endpoint URLs
                List<GenericEndpoint>? endpointUrls = ResolveEndpoints(context, registrationCode);
                // Null means no broker endpoint could be built for this registration code, so the
                // broker call cannot be made and the step fails before it starts.
                if (endpointUrls is null)
                {
                    const string errorMessage = "Unable to resolve broker endpoints for PerformResourceAction";
                    context.Set("LastError", errorMessage);
                    context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.Generic, message: errorMessage));
                    return StepResult.Failure("Failed");
                }

                // 4. Extract first resource
                var resource = GetFirstResource(getResourcesResult);
                // An absent result, a null response list or an empty list all lead here; this path
                // records the WorkspaceUnavailable category instead of Generic.
                if (resource is null)
                {
                    _logger.Error("[{StepName}] No resources available from GetResources result", Name);
                    const string errorMessage = "No WorkSpace resources available";
                    context.Set("LastError", errorMessage);
                    context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.WorkspaceUnavailable, message: errorMessage));
                    return StepResult.Failure("Failed");
                }

                // 5. Send "StartingWorkSpace" to update progress UI message
                _messenger.Send(new ConnectionStatusMessage(ConnectionMessageTypes.StartingWorkSpace));

                // Only the allocation call is inside this try, so the earlier failures return
                // without reaching the cancellation handlers.
                try
                {
                    // Create linked token source that cancels on either step token or user cancel
                    using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, userCancelCts.Token);

                    // 6. Call AllocateResource API
                    var allocateResult = await CallAllocateResourceAsync(
                        authenticateResult, resource, endpointUrls, context, linkedCts.Token)
                        .ConfigureAwait(false);

                    // A null result is handled the same as a failed call; the failure log and the
                    // messages use fallbacks when the result carries no code or text.
                    if (allocateResult is null || !allocateResult.Succeeded)
                    {
                        LogFailure(allocateResult);
                        // The broker's own message is preferred, and the fixed text is used only
                        // when the result or its message is null.
                        var errorMessage = allocateResult?.ErrorMessage ?? "PerformResourceAction API call failed";
                        context.Set("LastError", errorMessage);
                        // The broker error code may be null here when the result itself is null.
                        WorkflowErrors.WriteForBrokerFailure(context, allocateResult?.ErrorCode, errorMessage);
                        return StepResult.Failure("Failed");
                    }

                    // 7. Send "ConnectingWorkSpace" to transition progress UI
                    _messenger.Send(new ConnectionStatusMessage(ConnectionMessageTypes.ConnectingWorkSpace));

                    // 8. Log success with session details
                    LogSuccess(allocateResult, resource);

                    // 9. Set AllocateResourceResult in context
                    context.Set("AllocateResourceResult", allocateResult);

                    // This is returned only after AllocateResourceResult has been stored in the
                    // context.
                    return StepResult.Success("Succeeded");
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // Global timeout or application shutdown — propagate as cancellation
                    throw;
                }
                catch (OperationCanceledException)
                {
                    // User cancelled via the progress window
                    _logger.Info("[{StepName}] User cancelled connection", Name);
                    // The linked token was cancelled while the step token was not, so the cancel
                    // came from the progress window. The stored auth details are removed so that a
                    // retry after cancelling does not reuse them.
                    context.Remove("LatestAuthDetails");
                    return new StepResult("Cancel");
                }
            }
            finally
            {
                // Disposed after both the success and failure paths, including when the step
                // token's cancellation is rethrown.
                userCancelCts.Dispose();
            }
        }

        /// <summary>
        /// Resolves broker endpoint URLs using the shared BrokerEndpointResolver.
        /// </summary>
        private List<GenericEndpoint>? ResolveEndpoints(IWorkflowContext context, string registrationCode)
        {
            // The region key is optional; when it is absent it stays null and is passed to the
            // resolver as null.
            context.TryGet<string>("ResolvedRegionKey", out var resolvedRegionKey);
            return BrokerEndpointResolver.Resolve(
                registrationCode, _endpointBuilder, _logger, Name, resolvedRegionKey);
        }

        /// <summary>
        /// Extracts the first resource from the GetResources result.
        /// </summary>
        private static StreamableResource? GetFirstResource(GetResourcesResult? getResourcesResult)
        {
            if (getResourcesResult?.Response is null || getResourcesResult.Response.Count == 0)
            {
                return null;
            }

            // Only the first resource is used, and any others in the list are ignored.
            return getResourcesResult.Response[0];
        }

        /// <summary>
        /// Calls the AllocateResource API on the broker to start a WorkSpace session.
        /// </summary>
        private async Task<AllocateResourceResult?> CallAllocateResourceAsync(
            AuthenticateResult authenticateResult,
            StreamableResource resource,
            List<GenericEndpoint> endpointUrls,
            IWorkflowContext context,
            CancellationToken ct)
        {
            var clientVersion = BrokerEndpointResolver.GetProductVersion<AllocateResourceStep>();
            // The session id and token can be null when the auth result has no success details;
            // they are passed on as they are.
            var sessionId = authenticateResult.SuccessDetails?.SessionContext?.SessionId;
            var authToken = authenticateResult.SuccessDetails?.Value;

            // Resolve session context: prefer the one stored in the workflow context,
            // otherwise fall back to the auth result's context.
            if (!context.TryGet<BrokerAuthenticationContext>("SessionContext", out var sessionContext))
            {
                // The context's SessionContext is the one AuthenticateStep stored, and it takes
                // priority. The auth result's copy is used only when the context has none.
                sessionContext = authenticateResult.SuccessDetails?.SessionContext;
            }

            var request = new AllocateResourceRequest
            {
                ClientVersion = clientVersion,
                EndpointUrls = endpointUrls,
                ProxySettings = _settingsService.GetConnectionSettings(),
                ResourceId = resource.ResourceId,
                ResourceType = resource.ResourceType.ToString(),
                Protocol = Protocols.Highlander,
                SessionId = sessionId,
                AuthToken = authToken,
                DeviceUUID = _deviceIdentity.GetDeviceUUID(),
                SessionContext = sessionContext,
            };

            _logger.Info("[{StepName}] Calling AllocateResource — ResourceId: {ResourceId}, SessionId: {SessionId}",
                Name, resource.ResourceId, sessionId);

            // This check stops the step before a network request is started when cancellation has
            // already been requested.
            ct.ThrowIfCancellationRequested();

            var userSessionService = _serviceFactory.CreateUserSessionService(_logger);

            // Race the API call against cancellation so a cancel returns
            // without waiting for the network request to finish.
            var apiTask = userSessionService.PrepareSession(request);

            // This task completes only when the token is cancelled; it ends in the cancelled state
            // and is never awaited itself.
            var cancelTask = Task.Delay(Timeout.Infinite, ct);

            var completedTask = await Task.WhenAny(apiTask, cancelTask).ConfigureAwait(false);
            // If the cancel task wins, the method throws here and leaves apiTask running with
            // nothing waiting on it.
            if (completedTask == cancelTask)
            {
                ct.ThrowIfCancellationRequested();
            }

            // Awaiting here passes on any exception thrown by the API call itself.
            return await apiTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Logs successful allocation with session details.
        /// </summary>
        private void LogSuccess(AllocateResourceResult result, StreamableResource resource)
        {
            // The DCV session id is logged only when the response is the DCV type; any other
            // response type gets a shorter log line.
            if (result.Response is DcvAllocatedResourceResponse dcvResponse)
            {
                _logger.Info("[{StepName}] AllocateResource succeeded — ResourceId: {ResourceId}, DcvSessionId: {DcvSessionId}",
                    Name, resource.ResourceId, dcvResponse.DcvSessionId);
            }
            else
            {
                _logger.Info("[{StepName}] AllocateResource succeeded — ResourceId: {ResourceId}",
                    Name, resource.ResourceId);
            }
        }

        /// <summary>
        /// Logs failed allocation details.
        /// </summary>
        private void LogFailure(AllocateResourceResult? result)
        {
            // Either a null result or a null code is logged as "Unknown".
            var errorCode = result?.ErrorCode?.ToString() ?? "Unknown";
            var errorMessage = result?.ErrorMessage ?? "No error message";
            _logger.Error("[{StepName}] AllocateResource failed — ErrorCode: {ErrorCode}, Message: {Message}",
                Name, errorCode, errorMessage);
        }
    }
}
