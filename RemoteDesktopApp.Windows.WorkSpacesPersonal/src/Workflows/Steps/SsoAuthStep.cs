using Amazon.CalmeNix;

using CommunityToolkit.Mvvm.Messaging;

using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Models.Responses;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal;

using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps;

/// <summary>
/// Workflow step for SSO authentication.
/// Shows the SSO authentication view and waits for browser callback.
/// </summary>
public class SsoAuthStep : IWorkflowStep
{
    /// <summary>
    /// Dependencies are checked once at construction so ExecuteAsync can use them without null
    /// checks.
    /// </summary>
    private readonly IWorkSpacesMainRouter _router;
    private readonly IMessenger _messenger;
    private readonly ILogger _logger;

    public SsoAuthStep(IWorkSpacesMainRouter router, IMessenger messenger, ILogger logger)
    {
        ThrowIf.Argument.IsNull(router);
        ThrowIf.Argument.IsNull(messenger);
        ThrowIf.Argument.IsNull(logger);
        _router = router;
        _messenger = messenger;
        _logger = logger;
    }

    public string Name => "SsoAuth";

    /// <summary>
    /// Ends with "Cancel" on an auth page refresh, "Failed" when the view completes with no
    /// details, and "Succeeded" with the auth details and the SSO session flag otherwise.
    /// Cancellation of ct is not caught here and reaches the caller.
    /// </summary>
    public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
    {
        ThrowIf.Argument.IsNull(context);

        // Get the selected auth method from context
        var authMethod = context.Get<SSOAuthenticationMethod>(WorkflowContextKeys.SelectedAuthMethodKey);

        // Get the auth info result that holds the PKCE code verifier
        var authInfoResult = context.Get<GetAuthInfoResult>(WorkflowContextKeys.GetAuthInfoResultKey);

        // Create a TaskCompletionSource to wait for the SSO callback
        var tcs = new TaskCompletionSource<SSOAuthenticationDetails>();

        // Register cancellation
        var ctr = ct.Register(() => tcs.TrySetCanceled(ct));

        // Monitor for auth page refresh requests
        using var refreshMonitor = new AuthPageRefreshMonitor(_messenger, _logger, ct);

        // Show the SSO authentication page
        try
        {
            // The view completes the Tcs itself, so the key names must match what the SSO view
            // reads.
            var parameters = new Dictionary<string, object>
            {
                { "Tcs", tcs },
                { "AuthMethod", authMethod },
                { "CancellationToken", ct },
            };

            // Forward inline error message from a previous failed attempt
            var inlineError = context.ConsumeLastError();
            // ConsumeLastError clears the stored error, so a message is shown at most once.
            if (inlineError is not null)
            {
                parameters["Error"] = inlineError;
            }

            // Shell parameters are added after the step's own keys and may overwrite any that
            // share a name.
            context.PopulateShellParameters(parameters);

            // The page is shown before awaiting, so the view already has the Tcs when the user
            // acts.
            _router.ShowSsoAuth(parameters, ct);

            // Wait for either SSO callback or refresh notification
            var completedTask = await Task.WhenAny(tcs.Task, refreshMonitor.WaitForRefreshAsync()).ConfigureAwait(false);

            // Check if auth page refresh was requested (no longer on this page)
            if (completedTask == refreshMonitor.WaitForRefreshAsync())
            {
                _logger.Info("[{StepName}] Auth page refresh triggered, returning to GetAuthInfo", Name);
                // This flag tells the workflow to go back to GetAuthInfo rather than treat the
                // cancel as a user abort.
                context.Set(WorkflowContextKeys.AuthPageRefreshRequestedKey, true);
                return new StepResult("Cancel");
            }

            // The task has already completed here, so this await does not block. It rethrows if
            // the Tcs was cancelled.
            var authDetails = await tcs.Task;

            // A null result means the view completed without usable details, so the step fails
            // with a message for the next attempt.
            if (authDetails == null)
            {
                context.Set(WorkflowContextKeys.LastError, "Unable to start sign-in. The authentication configuration is incomplete.");
                return StepResult.Failure("Failed");
            }

            // Store the PKCE code verifier from AuthInfo (needed for OAuth token exchange)
            authDetails.PkceCodeVerifier = authInfoResult.PkceCodeVerifier;

            // Once SSO authentication succeeds, subsequent step auth providers should use IDC
            if (string.Equals(authDetails.AuthProvider, EUCConstants.ProviderSSO, StringComparison.OrdinalIgnoreCase)
                && string.Equals(authMethod.AuthProvider, EUCConstants.ProviderIDC, StringComparison.OrdinalIgnoreCase))
            {
                _logger.Info("[{StepName}] Overriding AuthProvider from {Original} to {Override} for IDC flow", Name, authDetails.AuthProvider, EUCConstants.ProviderIDC);
                // Only an SSO result from an IDC method is rewritten. Other provider pairs pass
                // through unchanged.
                authDetails.AuthProvider = EUCConstants.ProviderIDC;
            }

            // These entries become context values for the following steps.
            var result = new Dictionary<string, object>
            {
                { WorkflowContextKeys.LatestAuthDetailsKey, authDetails },
                { WorkflowContextKeys.IsSsoSessionKey, true }
            };

            return new StepResult("Succeeded", result);
        }
        finally
        {
            // The registration is released on every exit path, so a later cancellation of ct no
            // longer touches this Tcs.
            ctr.Dispose();
        }
    }
}
