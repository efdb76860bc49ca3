/*
 * Sends the user's latest credentials to the broker's authentication service and records the
 * outcome in the shared workflow context. ExecuteAsync reads the auth details, auth info and
 * registration code from context and resolves broker endpoints. CallAuthenticateAsync then builds
 * the request, reusing a session context left by an earlier round or creating one from the auth
 * info. On failure the step stores a user-facing message plus a categorized error and returns
 * Failure. On success it stores the result and session context, and writes any further
 * authentication methods back into GetAuthInfoResult so a later round can use them.
 */
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Workflow step that calls the Authenticate API with the user's credentials
    /// and processes the response by updating the workflow context.
    ///
    /// Reads from context: LatestAuthDetails, GetAuthInfoResult, RegistrationCode.
    /// Sets in context: AuthenticateResult, SessionContext, NextAuthenticationMethods (via GetAuthInfoResult).
    /// Returns Success on success or Failure on failure.
    /// </summary>
    public class AuthenticateStep : IWorkflowStep
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IEndpointBuilder _endpointBuilder;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;
        private readonly ILocalizationManager _localization;

        /// <summary>
        /// Each dependency is checked for null here, so a missing registration fails when the step
        /// is built rather than partway through a sign-in.
        /// </summary>
        public AuthenticateStep(
            IServiceFactory serviceFactory,
            IEndpointBuilder endpointBuilder,
            ISettingsService settingsService,
            ILogger logger,
            ILocalizationManager localization)
        {
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(localization, nameof(localization));

            _serviceFactory = serviceFactory;
            _endpointBuilder = endpointBuilder;
            _settingsService = settingsService;
            _logger = logger;
            _localization = localization;
        }

        /// <inheritdoc />
        public string Name => "Authenticate";

        /// <inheritdoc />
        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context, nameof(context));
            // Checking cancellation before any context reads means a workflow that is already
            // cancelled never reaches the broker.
            ct.ThrowIfCancellationRequested();

            // 1. Read authentication details from context
            var authDetails = context.Get<BaseAuthenticationDetails>("LatestAuthDetails");
            var authInfoResult = context.Get<GetAuthInfoResult>("GetAuthInfoResult");
            var registrationCode = context.Get<string>("RegistrationCode");

            // 2. Resolve endpoint URLs
            List<GenericEndpoint>? endpointUrls = ResolveEndpoints(context, registrationCode);
            // A null list means no broker endpoints could be resolved for this registration code
            // and region key, so there is nothing to call.
            if (endpointUrls is null)
            {
                // The generic localized text is stored here because no broker error message exists
                // yet.
                var errorMessage = _localization.GetString("AUTHENTICATE_GENERIC_ERROR");
                context.Set("LastError", errorMessage);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.Generic, message: errorMessage));
                return StepResult.Failure("Failed");
            }

            // 3. Read existing session context (may be null for first auth call)
            context.TryGet<BrokerAuthenticationContext>("SessionContext", out var previousSessionContext);

            // 4. Call Authenticate API
            var result = await CallAuthenticateAsync(
                authDetails, authInfoResult, previousSessionContext, endpointUrls, ct)
                .ConfigureAwait(false);

            // 5. Process result
            if (!result.Succeeded)
            {
                // The log gets the raw broker code and message, while LastError gets the mapped
                // text, which can differ from what the broker sent.
                LogFailure(result);
                context.Set("LastError", MapErrorToUserMessage(context, result));
                // The categorized error is built from the raw broker code and message, not from
                // the mapped user text stored just above.
                WorkflowErrors.WriteForBrokerFailure(context, result.ErrorCode, result.ErrorMessage);
                return StepResult.Failure("Failed");
            }

            LogSuccess(result);

            // Update session context for subsequent steps
            context.Set("AuthenticateResult", result);

            // SessionContext is only overwritten when the broker returned one, so an earlier
            // context survives a success that carries none and will be reused on the next call.
            if (result.SuccessDetails?.SessionContext is not null)
            {
                context.Set("SessionContext", result.SuccessDetails.SessionContext);
            }

            // 6. If broker returned more auth methods, update the auth info
            // so the state machine can evaluate the next methods
            if (result.NextAuthenticationMethods is { Count: > 0 })
            {
                // For example, a result with two methods logs a count of 2 and replaces the list.
                // A null or empty list skips this block and leaves the earlier
                // NextAuthenticationMethods unchanged.
                _logger.Info("[{StepName}] Broker returned {Count} next auth method(s) — multi-factor auth continues",
                    Name, result.NextAuthenticationMethods.Count);
                // This changes the same GetAuthInfoResult instance that was read from context,
                // then stores it again under its key.
                authInfoResult.NextAuthenticationMethods = result.NextAuthenticationMethods;
                context.Set("GetAuthInfoResult", authInfoResult);
            }

            return StepResult.Success("Succeeded");
        }

        /// <summary>
        /// Resolves broker endpoint URLs using the shared BrokerEndpointResolver.
        /// </summary>
        private List<GenericEndpoint>? ResolveEndpoints(IWorkflowContext context, string registrationCode)
        {
            context.TryGet<string>("ResolvedRegionKey", out var resolvedRegionKey);
            return BrokerEndpointResolver.Resolve(
                registrationCode, _endpointBuilder, _logger, Name, resolvedRegionKey);
        }

        /// <summary>
        /// Calls the Authenticate API on the broker service.
        /// </summary>
        private async Task<AuthenticateResult> CallAuthenticateAsync(
            BaseAuthenticationDetails authDetails,
            GetAuthInfoResult authInfoResult,
            BrokerAuthenticationContext? previousSessionContext,
            List<GenericEndpoint> endpointUrls,
            CancellationToken ct)
        {
            var clientVersion = BrokerEndpointResolver.GetProductVersion<AuthenticateStep>();
            // When the auth info yields no provider, the fixed fallback name is used both for a
            // new session context and in the log.
            var authProvider = authInfoResult.GetAuthProvider() ?? "WARP_DRIVE";

            // Build or reuse session context
            var sessionContext = previousSessionContext ?? new BrokerAuthenticationContext
            {
                SessionId = authInfoResult.SessionId,
                AuthProvider = authProvider
            };

            // When a previous session context is reused, its own SessionId and AuthProvider go
            // into the request. The provider that gets logged still comes from the auth info.
            var authenticationService = _serviceFactory.CreateAuthenticationService(_logger);

            var request = new AuthenticateRequest
            {
                ClientVersion = clientVersion,
                EndpointUrls = endpointUrls,
                ProxySettings = _settingsService.GetConnectionSettings(),
                AuthenticationDetails = authDetails,
                SessionContext = sessionContext,
            };

            _logger.Info("[{StepName}] Calling Authenticate API — SessionId: {SessionId}, AuthProvider: {AuthProvider}",
                Name, sessionContext.SessionId, authProvider);

            // The token is checked only at this point, because Authenticate receives no token. A
            // cancel that arrives later waits for the broker call to finish.
            ct.ThrowIfCancellationRequested();
            return await authenticationService.Authenticate(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Logs successful authentication with key details.
        /// </summary>
        private void LogSuccess(AuthenticateResult result)
        {
            _logger.Info("[{StepName}] Authenticate succeeded", Name);

            // SuccessDetails can be null even on success, so the directory and domain lines are
            // only logged when it is present, with "N/A" for missing values.
            if (result.SuccessDetails is not null)
            {
                _logger.Info("[{StepName}]   DirectoryId: {DirectoryId}",
                    Name, result.SuccessDetails.DirectoryId ?? "N/A");
                _logger.Info("[{StepName}]   DomainName: {DomainName}",
                    Name, result.SuccessDetails.DomainName ?? "N/A");
            }

            if (result.NextAuthenticationMethods is not null)
            {
                foreach (var method in result.NextAuthenticationMethods)
                {
                    // Each method is logged by its runtime type name, which shows which concrete
                    // authentication method the broker asked for next.
                    _logger.Info("[{StepName}]   NextAuthMethod: {MethodType} (Priority={Priority})",
                        Name, method.GetType().Name, method.Priority);
                }
            }
        }

        /// <summary>
        /// Logs failed authentication details.
        /// </summary>
        private void LogFailure(AuthenticateResult result)
        {
            _logger.Error("[{StepName}] Authenticate failed — ErrorCode: {ErrorCode}, Message: {Message}",
                Name, result.ErrorCode, result.ErrorMessage);
        }

        private string MapErrorToUserMessage(IWorkflowContext context, AuthenticateResult result)
        {
            // When the selected method was device authentication, every broker error is replaced
            // by the device-not-authorized text.
            if (context.TryGet<BaseAuthenticationMethod>("SelectedAuthMethod", out var selectedMethod) &&
                selectedMethod is DeviceAuthenticationMethod)
            {
                return _localization.GetString("DEVICE_AUTH_NOT_AUTHORIZED");
            }

            // For other methods the broker's message is shown as is, and the generic localized
            // text is used only when that message is null.
            return result.ErrorMessage ?? _localization.GetString("AUTHENTICATE_GENERIC_ERROR");
        }
    }
}
