/*
 * Picks the authentication method for the next sign-in attempt and stores it under
 * "SelectedAuthMethod". A "FallbackAuthMethod" already in the context takes precedence and is
 * removed once used, so it applies to a single pass. Otherwise the choice comes from the
 * GetAuthInfoResult stored by an earlier step: reconnect-only methods are dropped, the lowest
 * Priority value wins, and only three method types are accepted. Each failure sets "LastError" and
 * returns a failed result.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

using Amazon.CalmeNix;

using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    public class ResolveAuthMethodStep : IWorkflowStep
    {
        private readonly ILogger _logger;

        public ResolveAuthMethodStep(ILogger logger)
        {
            ThrowIf.Argument.IsNull(logger, nameof(logger));

            _logger = logger;
        }

        public string Name => "ResolveAuthMethod";

        public Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context, nameof(context));

            ct.ThrowIfCancellationRequested();

            // Check for a fallback auth method from UnsupportedCredential recovery
            if (context.TryGet<WarpDriveAuthenticationMethod>("FallbackAuthMethod", out var fallback))
            {
                _logger.Info("[ResolveAuthMethod] Using fallback auth method (UnsupportedCredential recovery)");
                // The explicit type argument stores the fallback as a BaseAuthenticationMethod
                // rather than as its concrete type.
                context.Set<BaseAuthenticationMethod>("SelectedAuthMethod", fallback);
                // Removing the key keeps the fallback from being picked again if this step runs
                // once more with the same context.
                context.Remove("FallbackAuthMethod");
                return Task.FromResult(StepResult.Success("Succeeded"));
            }

            var authInfoResult = context.Get<GetAuthInfoResult>("GetAuthInfoResult");

            // A null list and an empty list are treated alike: nothing to choose from.
            if (authInfoResult.NextAuthenticationMethods == null || authInfoResult.NextAuthenticationMethods.Count == 0)
            {
                _logger.Error("[ResolveAuthMethod] No authentication methods available");
                context.Set("LastError", "No authentication methods available");
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            // Pick the highest-priority method, skipping reconnect-only methods
            var actionableMethods = authInfoResult.NextAuthenticationMethods
                .Where(m => m is not ReconnectAuthenticationMethod)
                .OrderBy(m => m.Priority)
                .ToList();

            // An empty list here means every returned method was reconnect-only.
            if (actionableMethods.Count == 0)
            {
                _logger.Info("[ResolveAuthMethod] Only ReconnectAuthenticationMethod returned — no actionable methods");
                context.Set("LastError", "No supported authentication methods available");
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            // Lower Priority values sort first. For example, priorities 3 and 1 select the method
            // with priority 1. OrderBy is stable, so tied methods keep the server's order.
            var selectedMethod = actionableMethods.First();
            // The choice is stored before the type check, so an unsupported method remains in the
            // context even when the step fails below.
            context.Set("SelectedAuthMethod", selectedMethod);

            _logger.Info("[ResolveAuthMethod] Selected auth method: {MethodType} (Priority={Priority})",
                selectedMethod.GetType().Name, selectedMethod.Priority);

            // Validate the method type is one we can handle
            if (selectedMethod is not SSOAuthenticationMethod
                && selectedMethod is not WarpDriveAuthenticationMethod
                && selectedMethod is not DeviceAuthenticationMethod)
            {
                // Only SSO, WarpDrive and Device methods pass; any other subtype fails the step.
                _logger.Error("[ResolveAuthMethod] Unsupported authentication method type: {MethodType}",
                    selectedMethod.GetType().Name);
                context.Set("LastError",
                    $"Unsupported authentication method: {selectedMethod.GetType().Name}");
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            return Task.FromResult(StepResult.Success("Succeeded"));
        }
    }
}
