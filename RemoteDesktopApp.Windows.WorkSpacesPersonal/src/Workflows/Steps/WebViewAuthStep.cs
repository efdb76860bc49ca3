using Amazon.CalmeNix;

using CommunityToolkit.Mvvm.Messaging;

using EUCRemoteDesktopLib;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;
using RemoteDesktopApp.Windows.WorkSpacesPersonal;

using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps;

/// <summary>
/// Workflow step for WebView-based authentication.
/// Shows the WebView login view and waits for auth callback completion.
/// </summary>
public class WebViewAuthStep : IWorkflowStep
{
    private readonly IWorkSpacesMainRouter _router;
    private readonly IMessenger _messenger;
    private readonly ILogger _logger;
    private readonly string _stepName;

    /// <summary>
    /// One class serves several named steps, so the step name comes from the caller.
    /// </summary>
    public WebViewAuthStep(IWorkSpacesMainRouter router, IMessenger messenger, ILogger logger, string stepName)
    {
        ThrowIf.Argument.IsNull(router);
        ThrowIf.Argument.IsNull(messenger);
        ThrowIf.Argument.IsNull(logger);
        _router = router;
        _messenger = messenger;
        _logger = logger;
        _stepName = stepName;
    }

    public string Name => _stepName;

    public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
    {
        ThrowIf.Argument.IsNull(context);

        // Get the selected auth method from context
        var authMethod = context.Get<BaseAuthenticationMethod>(WorkflowContextKeys.SelectedAuthMethodKey);
        var registrationCode = context.Get<string>(WorkflowContextKeys.RegistrationCodeKey);

        // Create a TaskCompletionSource to wait for the auth callback
        var tcs = new TaskCompletionSource<WebViewAuthResult>();

        // Register cancellation
        var ctr = ct.Register(() => tcs.TrySetCanceled(ct));

        // Monitor for auth page refresh requests
        using var refreshMonitor = new AuthPageRefreshMonitor(_messenger, _logger, ct);

        // Build parameters for the WebView auth view
        try
        {
            // The WebView view completes the Tcs, so these key names must match what that view
            // reads.
            var parameters = new Dictionary<string, object>
            {
                { "Tcs", tcs },
                { "AuthMethod", authMethod },
                { "RegistrationCode", registrationCode! }
            };

            // Forward inline error message from a previous failed attempt
            var inlineError = context.ConsumeLastError();
            if (inlineError is not null)
            {
                parameters["Error"] = inlineError;
            }

            // Flag a follow-up sign-in so the WebView can skip the Login tab; device auth always shows it.
            if (context.TryGet<BaseAuthenticationDetails>(WorkflowContextKeys.LatestAuthDetailsKey, out var latestAuth) &&
                latestAuth is not DeviceAuthDetails)
            {
                // Any earlier non-device auth result marks this as a follow-up sign-in. Device
                // auth keeps the Login tab visible.
                parameters["PostSsoAuth"] = true;
            }

            // Shell parameters are added before the branding and URI entries, so those later
            // entries take precedence on matching keys.
            context.PopulateShellParameters(parameters);

            // Forward branding forgot-password link to the WebView so it can detect navigation
            var forgotPasswordUrl = context.GetBrandingForgotPasswordLink();
            // Without this entry the view cannot recognise navigation to the branding reset page.
            if (forgotPasswordUrl is not null)
            {
                parameters["ForgotPasswordUrl"] = forgotPasswordUrl;
            }

            // Forward pre-populated credentials/code from the sign-in link URI parameters
            if (context.TryGet<string>("UriUsername", out var uriUsername) && !string.IsNullOrWhiteSpace(uriUsername))
            {
                parameters["UriUsername"] = uriUsername;
                // URI values are removed after use, so they pre-fill only the first sign-in page
                // and not a retry.
                context.Remove("UriUsername");
            }
            if (context.TryGet<string>("UriMfaCode", out var uriMfaCode) && !string.IsNullOrWhiteSpace(uriMfaCode))
            {
                parameters["UriMfaCode"] = uriMfaCode;
                context.Remove("UriMfaCode");
            }

            // Show the WebView auth view - this opens the WebView
            _router.ShowWebViewAuth(parameters, ct);

            // Wait for either sign-in completion or refresh notification
            var completedTask = await Task.WhenAny(tcs.Task, refreshMonitor.WaitForRefreshAsync()).ConfigureAwait(false);

            // Check if auth page refresh was requested (no longer on this page)
            if (completedTask == refreshMonitor.WaitForRefreshAsync())
            {
                _logger.Info("[{Step}] Auth page refresh triggered, returning to GetAuthInfo", _stepName);
                // This flag routes the workflow back to GetAuthInfo instead of ending the sign-in.
                context.Set(WorkflowContextKeys.AuthPageRefreshRequestedKey, true);
                return new StepResult("Cancel");
            }

            // Already complete, so this returns at once or rethrows the cancellation or failure
            // set by the view.
            var authResult = await tcs.Task;

            // Store the auth result in context for the next step
            context.Set(WorkflowContextKeys.ContextKeySavedUserName, authResult.username);

            // Track whether authentication used a smart card
            context.Set(WorkflowContextKeys.SmartCardAuthKey, authResult.UsedSmartCard);

            // Create WarpDrive auth details with the token
            var warpDriveDetails = new WarpDriveAuthenticationDetails()
            {
                Token = authResult.AuthCode
            };

            // Pass auth details to the next step
            var result = new Dictionary<string, object>
            {
                { WorkflowContextKeys.LatestAuthDetailsKey, warpDriveDetails }
            };

            // The WarpDrive token replaces any earlier auth details under the same key for the
            // next step.
            return new StepResult("Succeeded", result);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Step-level cancellation — propagate
            throw;
        }
        catch (OperationCanceledException)
        {
            // The pending sign-in was cancelled elsewhere
            return new StepResult("Cancel");
        }
        catch (SignInPageLoadException ex)
        {
            // A load failure also records a categorised WorkflowError, so callers can tell it
            // apart from other failures.
            _logger.Error("[{Step}] Sign-in page failed to load: {Error}", _stepName, ex.Message);
            context.Set(WorkflowContextKeys.LastError, ex.Message);
            context.Set("WorkflowError", new WorkflowError(WorkflowErrorCategory.SignInPageLoadFailed, message: ex.Message));
            return new StepResult("Failed");
        }
        catch (Exception ex)
        {
            // Any other exception becomes "Failed" with its message kept for display on the next
            // attempt.
            context.Set(WorkflowContextKeys.LastError, ex.Message);
            return new StepResult("Failed");
        }
        finally
        {
            // Releases the cancellation callback on every path, including the catch blocks above.
            ctr.Dispose();
        }
    }
}
