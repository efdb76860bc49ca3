/*
 * Shows the registration page and suspends the workflow until the page completes a
 * TaskCompletionSource, which reaches the page through the navigation dictionary under "Tcs". The
 * page also receives any pending error, previously entered values and a branding logo. The
 * submitted code and optional name are then written back to the context for later steps.
 * Cancelling the token cancels the pending task, so the await throws a cancellation exception
 * instead of returning.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Result record for the registration page, carrying the code and optional name.
    /// </summary>
    public record RegistrationResult(string RegistrationCode, string? Name = null);

    /// <summary>
    /// Navigates to the registration page and awaits the registration code submission.
    /// Publishes the registration code to the workflow context for subsequent steps.
    /// </summary>
    public class ShowRegistrationStep : IWorkflowStep
    {
        private readonly IWorkSpacesMainRouter _router;

        public ShowRegistrationStep(IWorkSpacesMainRouter router)
        {
            ThrowIf.Argument.IsNull(router, nameof(router));

            _router = router;
        }

        public string Name => "ShowRegistration";

        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            ThrowIf.Argument.IsNull(context, nameof(context));

            var tcs = new TaskCompletionSource<RegistrationResult>();
            // The registration is disposed in the finally block, so the cancel callback does not
            // outlive this step.
            var ctr = ct.Register(() => tcs.TrySetCanceled(ct));

            try
            {
                var navigationContext = new Dictionary<string, object>
                {
                    { "Tcs", tcs }
                };

                // An error is passed to the page only when ConsumeLastError returns a non-null
                // value.
                if (context.ConsumeLastError() is { } lastError)
                {
                    navigationContext["Error"] = lastError;
                }

                // Pre-fill from the registration already in the context
                if (context.TryGet("RegistrationCode", out string? prefillCode))
                {
                    // A code left by an earlier pass, such as after a failed attempt, pre-fills
                    // the form.
                    navigationContext["PrefillRegistrationCode"] = prefillCode!;
                }

                if (context.TryGet("RegistrationName", out string? prefillName)
                    && prefillName != null)
                {
                    navigationContext["PrefillName"] = prefillName;
                }

                if (context.GetBrandingLogoUrl() is { } logoUrl)
                {
                    navigationContext["LogoUrl"] = logoUrl;
                }

                _router.NavigateToRegistration(navigationContext, ct);

                // Completes only when the page sets a result or the token cancels the task.
                var registrationResult = await tcs.Task;
                context.Set("RegistrationCode", registrationResult.RegistrationCode);
                // Name may be null, and it is stored as-is, replacing any earlier name.
                context.Set("RegistrationName", registrationResult.Name);
                return StepResult.Success("Succeeded");
            }
            finally
            {
                ctr.Dispose();
            }
        }
    }
}
