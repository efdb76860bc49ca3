/*
 * Resolves a typed registration code or connection alias to a region, builds broker endpoints for
 * that region, and calls the GetAuthInfo service to start authentication, as one step of a
 * workflow. ExecuteAsync reads "RegistrationCode" from the shared workflow context and passes it
 * to ResolveRegistrationAsync, which does a DNS lookup for aliases and a prefix parse for codes.
 * The normalized code, region key and type are then written back to the context before the service
 * call. A remembered username, stripped of any domain prefix, is sent with the request, and the
 * call is repeated once without it if the service rejects the input. On failure the step writes a
 * localized "LastError" and, when the failure can be classified, a "WorkflowError"; on success it
 * stores the result under "GetAuthInfoResult" and broadcasts a registration-completed message.
 */
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Holds only injected services; all per-run data passes through the workflow context, and each
    /// service call creates a new authentication service from the factory.
    /// </summary>
    public class GetAuthInfoStep : IWorkflowStep
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IEndpointBuilder _endpointBuilder;
        private readonly IMessenger _messenger;
        private readonly ISettingsService _settingsService;
        private readonly ILogger _logger;
        private readonly ILocalizationManager _localization;
        private readonly IRememberedUsernameService _rememberedUsernameService;
        private readonly IDomainResolver _domainResolver;

        /// <summary>
        /// Every dependency is checked for null before any field is assigned, so a step is never
        /// built with a missing service.
        /// </summary>
        public GetAuthInfoStep(IServiceFactory serviceFactory, IEndpointBuilder endpointBuilder, IMessenger messenger, ISettingsService settingsService, ILogger logger, ILocalizationManager localization, IRememberedUsernameService rememberedUsernameService, IDomainResolver domainResolver)
        {
            ThrowIf.Argument.IsNull(serviceFactory);
            ThrowIf.Argument.IsNull(endpointBuilder);
            ThrowIf.Argument.IsNull(messenger);
            ThrowIf.Argument.IsNull(settingsService);
            ThrowIf.Argument.IsNull(logger);
            ThrowIf.Argument.IsNull(localization);
            ThrowIf.Argument.IsNull(rememberedUsernameService);
            ThrowIf.Argument.IsNull(domainResolver);
            _serviceFactory = serviceFactory;
            _endpointBuilder = endpointBuilder;
            _messenger = messenger;
            _settingsService = settingsService;
            _logger = logger;
            _localization = localization;
            _rememberedUsernameService = rememberedUsernameService;
            _domainResolver = domainResolver;
        }

        /// <summary>
        /// Used as the "[{StepName}]" tag in every log line this step writes.
        /// </summary>
        public string Name => "GetAuthInfo";

        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context);
            // Cancellation is checked before the context is changed, so a cancelled run leaves the
            // previous values in place.
            ct.ThrowIfCancellationRequested();

            // Clears flags from an earlier run. A later failure may not write a new WorkflowError,
            // for example on the network-error path, so without this a stale error could be read
            // as the current one.
            context.Remove("AuthPageRefreshRequested");
            context.Remove("WorkflowError");

            // Trimming lets inputs with surrounding spaces still match the alias check and the
            // prefix parse.
            var registrationInput = context.Get<string>("RegistrationCode").Trim();

            // 1. Resolve region - returns the normalized registration code (alias lowercased when alias is given)
            var (regCode, regType, regionKey, resolveError) = await ResolveRegistrationAsync(registrationInput, ct).ConfigureAwait(false);
            // Every failure return from ResolveRegistrationAsync sets a message, and the fallback
            // covers any path that does not.
            if (regCode is null || regionKey is null)
            {
                var message = resolveError ?? _localization.GetString("REGISTER_GENERIC_ERROR");
                context.Set("LastError", message);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.InvalidRegistrationCode, message: message));
                return StepResult.Failure("Failed");
            }

            // A null region means the parsed key is not in this client's region table, so this is
            // reported as an invalid code rather than a service error.
            var region = RegistrationCodeParser.ResolveRegion(regCode, regionKey);
            if (region is null)
            {
                _logger.Error("[{StepName}] Region '{RegionKey}' is not known to this client", Name, regionKey);
                var message = _localization.GetString("REGISTER_GENERIC_ERROR");
                context.Set("LastError", message);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.InvalidRegistrationCode, message: message));
                return StepResult.Failure("Failed");
            }

            // 2. Build endpoints
            var endpointUrls = _endpointBuilder.BuildWsBrokerEndpoints(region);
            // At this point the code and region are valid, so a missing endpoint list is reported
            // as Generic, not as an invalid registration code.
            if (endpointUrls == null || endpointUrls.Count == 0)
            {
                _logger.Error("[{StepName}] No broker endpoints for region: {Region}", Name, region.Name);
                var message = _localization.GetString("REGISTER_GENERIC_ERROR");
                context.Set("LastError", message);
                context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.Generic, message: message));
                return StepResult.Failure("Failed");
            }

            // These values are written only after local validation has passed, so an early failure
            // leaves the user's original input in the context. For an alias, the stored code is
            // the lowercased form.
            context.Set("RegistrationCode", regCode);
            context.Set("ResolvedRegionKey", regionKey);
            context.Set("RegistrationType", regType);

            // 3. Fetch remember username
            var prepopulateUsername = await GetPrepopulateUsername(regCode);

            // 4. Call GetAuthInfo (with one silent retry on input validation errors).
            var result = await CallGetAuthInfoAsync(regCode, regType, prepopulateUsername, endpointUrls, ct).ConfigureAwait(false);

            // Retries at most once, and only when a username was sent and the error is an
            // input-validation code. Example: a stored "CORP\jdoe" is sent as "jdoe"; if the
            // service returns InvalidRequestArgument, the second call sends null instead.
            if (!result.Succeeded && prepopulateUsername is not null && IsInputValidationError(result))
            {
                _logger.Warning(
                    "[{StepName}] GetAuthInfo rejected input with a prepopulate username present (ErrorCode={ErrorCode}) — " +
                    "retrying once without it",
                    Name, result.ErrorCode);

                result = await CallGetAuthInfoAsync(regCode, regType, null, endpointUrls, ct).ConfigureAwait(false);
            }

            // Order on failure: log the error, set the localized LastError, then write a
            // classified WorkflowError. If the failure cannot be classified,
            // WorkflowErrors.WriteIfNetworkError handles it using the code and message.
            if (!result.Succeeded)
            {
                LogFailure(result);
                context.Set("LastError", MapErrorToUserMessage(result));
                if (TryClassifyForPostAuthRoute(result, out var postAuthCategory))
                {
                    // The WorkflowError carries the raw service message, while LastError holds the
                    // localized text shown to the user.
                    context.Set("WorkflowError", new WorkflowError(postAuthCategory, message: result.ErrorMessage));
                }
                else
                {
                    WorkflowErrors.WriteIfNetworkError(context, result.ErrorCode, result.ErrorMessage);
                }
                return StepResult.Failure("Failed");
            }

            LogSuccess(result);
            // Subscribers receive the normalized code: the lowercased alias, or the trimmed
            // registration code.
            _messenger.Send(new RegistrationCompletedMessage(regCode));
            context.Set("GetAuthInfoResult", result);
            return StepResult.Success("Succeeded");
        }

        /// <summary>
        /// On any failure, RegCode and RegionKey are null, RegType is its default value, and
        /// ErrorMessage holds the localized generic error text.
        /// </summary>
        private async Task<(string? RegCode, RegistrationType RegType, string? RegionKey, string? ErrorMessage)> ResolveRegistrationAsync(string registrationInput, CancellationToken ct)
        {
            // Empty or whitespace-only input is rejected before the alias check runs.
            if (string.IsNullOrWhiteSpace(registrationInput))
            {
                _logger.Error("[{StepName}] Registration input is empty", Name);
                return (null, default, null, _localization.GetString("REGISTER_GENERIC_ERROR"));
            }

            // Alias path: resolve the region key for the alias via a DNS lookup.
            // The alias itself (lowercased) is used as the registration code.
            if (RegistrationCodeParser.IsConnectionAlias(registrationInput))
            {
                var alias = registrationInput.ToLowerInvariant();
                _logger.Info("[{StepName}] Resolving region for connection alias: {Alias}", Name, alias);
                string? aliasRegionKey;
                try
                {
                    aliasRegionKey = await _domainResolver.ResolveRegionKeyAsync(alias, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error("[{StepName}] DNS lookup threw for alias {Alias}: {Message}", Name, alias, ex.Message);
                    return (null, default, null, _localization.GetString("REGISTER_GENERIC_ERROR"));
                }

                // A lookup that finishes but yields an empty or whitespace key is treated the same
                // as a failed lookup.
                if (string.IsNullOrWhiteSpace(aliasRegionKey))
                {
                    _logger.Error("[{StepName}] DNS TXT lookup returned no region key for alias: {Alias}", Name, alias);
                    return (null, default, null, _localization.GetString("REGISTER_GENERIC_ERROR"));
                }

                _logger.Info("[{StepName}] Region Key obtained from alias: {RegionKey}", Name, aliasRegionKey);
                return (alias, RegistrationType.ConnectionAlias, aliasRegionKey, null);
            }

            // Standard registration code path
            var regionKey = RegistrationCodeParser.GetRegionKey(registrationInput);
            // Logs "(invalid)" when the prefix parse returns null, so the log line is written
            // before the check below.
            _logger.Info("[{StepName}] Resolving region for registration code prefix: {Prefix}", Name, regionKey ?? "(invalid)");
            if (string.IsNullOrEmpty(regionKey))
            {
                _logger.Error("[{StepName}] Cannot resolve region from registration code", Name);
                return (null, default, null, _localization.GetString("REGISTER_GENERIC_ERROR"));
            }

            // A standard code keeps the user's casing, unlike an alias, which is lowercased.
            return (registrationInput, RegistrationType.RegistrationCode, regionKey, null);
        }

        /// <summary>
        /// Returns the bare username (no "DOMAIN\" prefix) of the last user remembered for this regcode,
        /// or null if none was recorded. Any domain prefix in the stored value
        /// (e.g. "workgroup\user") is stripped so the Username field shows only the user part.
        /// </summary>
        private async Task<string?> GetPrepopulateUsername(string registrationCode)
        {
            // Stays null if the lookup throws, so the step continues without a prefilled username.
            var prepopulateUsername = default(string);

            try
            {
                prepopulateUsername = await _rememberedUsernameService.GetUserName(registrationCode);
                if (!string.IsNullOrWhiteSpace(prepopulateUsername))
                    _logger.Debug("[{StepName}] Username retrieved successfully from remembered username service for regCode: {RegCode}", Name, registrationCode);
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The error is swallowed because a missing
                // prefill should not block registration.
                _logger.Error("[{StepName}] Failed to retrieve remembered username for regCode: {RegCode}. Error: {Message}", Name, registrationCode, ex.Message);
            }

            return StripDomainPrefix(prepopulateUsername);
        }

        /// <summary>
        /// Strips any "DOMAIN\" prefix by keeping only the part after the last backslash,
        /// and returns null if nothing is left after the split.
        /// </summary>
        private static string? StripDomainPrefix(string? username)
        {
            if (string.IsNullOrWhiteSpace(username))
                return null;

            // Example: "corp\sub\jdoe " becomes "jdoe", "CORP\" becomes an empty string and
            // therefore null, and a name without a backslash is returned trimmed.
            var parts = username.Split('\\');
            var stripped = parts[^1].Trim();
            return string.IsNullOrWhiteSpace(stripped) ? null : stripped;
        }

        /// <summary>
        /// True when the result indicates a GetAuthInfo input was rejected as malformed
        /// (InvalidRequestArgument or InputValidationFailure). Used to gate the silent
        /// no-prepopulate retry.
        /// </summary>
        private static bool IsInputValidationError(GetAuthInfoResult result)
            => (int?)result.ErrorCode == (int)AppError.InvalidRequestArgument
            || (int?)result.ErrorCode == (int)AppError.InputValidationFailure;

        /// <summary>
        /// Builds a fresh service and request on each call, so the retry does not reuse the state
        /// of the first attempt.
        /// </summary>
        private async Task<GetAuthInfoResult> CallGetAuthInfoAsync(string registrationCode, RegistrationType regType, string? prepopulateUsername, List<GenericEndpoint> endpointUrls, CancellationToken ct)
        {
            // Send the app's own version, not the EUCRemoteDesktopLib DLL's version.
            var productVersion = typeof(GetAuthInfoStep).Assembly.GetName().Version?.ToString() ?? "0.0.0";

            var authService = _serviceFactory.CreateAuthenticationService(_logger);
            var request = new GetAuthInfoRequest
            {
                ClientVersion = productVersion,
                EndpointUrls = endpointUrls,
                ProxySettings = _settingsService.GetConnectionSettings(),
                RegCode = registrationCode,
                RegType = regType,
                ProductVersion = productVersion,
                Platform = "Windows",
                PrepopulateUsername = prepopulateUsername
            };

            _logger.Info("[{StepName}] Calling GetAuthInfo API (RegType={RegType})", Name, regType);
            // This is the last cancellation check. GetAuthInfo is not given the token, so once the
            // request starts it runs to completion.
            ct.ThrowIfCancellationRequested();

            return await authService.GetAuthInfo(request).ConfigureAwait(false);
        }

        /// <summary>
        /// Each next authentication method is logged by its runtime type name, and missing
        /// directory or organization values are logged as "N/A".
        /// </summary>
        private void LogSuccess(GetAuthInfoResult result)
        {
            _logger.Info("[{StepName}] GetAuthInfo succeeded — SessionId: {SessionId}", Name, result.SessionId);
            if (result.NextAuthenticationMethods != null)
                foreach (var m in result.NextAuthenticationMethods)
                    _logger.Info("[{StepName}]   NextAuthMethod: {Type} (Priority={Priority})", Name, m.GetType().Name, m.Priority);
            if (result.RegistrationCode != null)
                _logger.Info("[{StepName}]   RegistrationCode: {Code}", Name, result.RegistrationCode.FullRegistrationCode);
            _logger.Info("[{StepName}]   DirectoryId: {DirectoryId}", Name, result.DirectoryId ?? "N/A");
            _logger.Info("[{StepName}]   OrgName: {OrgName}", Name, result.OrgName ?? "N/A");
        }

        private void LogFailure(GetAuthInfoResult result)
            => _logger.Error("[{StepName}] GetAuthInfo failed — ErrorCode: {ErrorCode}, Message: {Message}", Name, result.ErrorCode, result.ErrorMessage);

        /// <summary>
        /// Checks run in order of precedence: the ACCESS_DENIED text first, then the invalid-code
        /// group, then service-not-ready, then network codes, then the generic error. These first
        /// three checks mirror TryClassifyForPostAuthRoute, so both must be changed together when
        /// codes are added.
        /// </summary>
        private string MapErrorToUserMessage(GetAuthInfoResult result)
        {
            // A null message is treated as empty, so the Contains check below cannot throw.
            var errorMessage = result.ErrorMessage ?? "";

            // Detect ACCESS_DENIED from service (platform not authorized)
            if (errorMessage.Contains("ACCESS_DENIED", StringComparison.OrdinalIgnoreCase))
                return _localization.GetString("PLATFORM_NOT_AUTHORIZED");

            // The cast to int? makes a null ErrorCode match none of these codes, so it falls
            // through to the later checks. Rate-limit rejections share the invalid-code text.
            if ((int?)result.ErrorCode == (int)AppError.RegCodeNotFound ||
                (int?)result.ErrorCode == (int)AppError.InputValidationFailure ||
                (int?)result.ErrorCode == (int)AppError.InvalidRequestArgument ||
                (int?)result.ErrorCode == (int)AppError.ConnectionAliasNotFound ||
                (int?)result.ErrorCode == (int)AppError.RegistrationRateLimitExceeded)
                return _localization.GetString("REGISTER_INVALID_CODE_ERROR");

            if ((int?)result.ErrorCode == (int)AppError.WorkforceStackNotReady)
                return _localization.GetString("SERVICE_UNAVAILABLE_ERROR");

            // Network codes are checked only after the service-specific codes, so an explicit
            // service code always gets its own message.
            if (WorkflowErrors.IsNetworkError(result.ErrorCode))
                return _localization.GetString("REGISTER_NETWORK_ERROR");

            return _localization.GetString("REGISTER_GENERIC_ERROR");
        }

        /// <summary>
        /// Decides whether <paramref name="result"/> belongs to one of the
        /// routing categories recorded as the workflow error. Returns false for
        /// all other failures, which are left to the network-error path.
        /// </summary>
        private static bool TryClassifyForPostAuthRoute(GetAuthInfoResult result, out WorkflowErrorCategory category)
        {
            // Order matters: ACCESS_DENIED may be attached to any error code, so the
            // string match runs first.
            var errorMessage = result.ErrorMessage ?? string.Empty;
            if (errorMessage.Contains("ACCESS_DENIED", StringComparison.OrdinalIgnoreCase))
            {
                category = WorkflowErrorCategory.PlatformNotAuthorized;
                return true;
            }

            if ((int?)result.ErrorCode == (int)AppError.RegCodeNotFound ||
                (int?)result.ErrorCode == (int)AppError.InputValidationFailure ||
                (int?)result.ErrorCode == (int)AppError.InvalidRequestArgument ||
                (int?)result.ErrorCode == (int)AppError.ConnectionAliasNotFound ||
                (int?)result.ErrorCode == (int)AppError.RegistrationRateLimitExceeded)
            {
                category = WorkflowErrorCategory.InvalidRegistrationCode;
                return true;
            }

            if ((int?)result.ErrorCode == (int)AppError.WorkforceStackNotReady)
            {
                category = WorkflowErrorCategory.ServiceUnavailable;
                return true;
            }

            // These service-side failures are routed as a generic workflow error.
            if ((int?)result.ErrorCode == (int)AppError.WorkflowTimeout ||
                (int?)result.ErrorCode == (int)AppError.WorkflowStepFailure ||
                (int?)result.ErrorCode == (int)AppError.UnknownError)
            {
                // Unlike the other groups, these codes have no dedicated text in
                // MapErrorToUserMessage, so unless they count as network errors the user sees the
                // generic message.
                category = WorkflowErrorCategory.Generic;
                return true;
            }

            // The out value must be assigned, but the caller ignores it when the method returns
            // false.
            category = WorkflowErrorCategory.Generic;
            return false;
        }
    }
}
