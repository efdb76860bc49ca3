using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Entry workflow step that checks for existing saved registration codes.
    /// If the context already contains a RegistrationCode, immediately succeeds
    /// so the caller's code is used instead of the saved one.
    /// Otherwise loads the current registration from the store and sets RegistrationCode in context.
    ///
    /// Returns Success if a registration code is available, otherwise Failure.
    /// </summary>
    public class CheckSavedRegistrationStep : IWorkflowStep
    {
        private readonly IRegistrationStore _store;

        /// <summary>
        /// Unlike the other steps, there is no null check on the store here.
        /// </summary>
        public CheckSavedRegistrationStep(IRegistrationStore store)
        {
            _store = store;
        }

        /// <inheritdoc />
        public string Name => "CheckSavedRegistration";

        /// <inheritdoc />
        public Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            // If a registration code was already set (e.g. after RegisterDevice),
            // skip the saved registration — the caller already knows which code to use.
            if (context.TryGet<string>("RegistrationCode", out var existingCode) &&
                !string.IsNullOrWhiteSpace(existingCode))
            {
                return Task.FromResult(StepResult.Success("Succeeded"));
            }

            // A forced fresh sign-in bypasses the saved registration.
            if (context.TryGet<object>("ForceFreshSignIn", out _))
            {
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            // No saved registrations → go to Registration UI
            if (!_store.HasSavedCodes)
            {
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            // Load current registration
            var current = _store.GetCurrentRegistration();
            // Saved codes can exist without a current one being selected, and this also sends the
            // user to registration.
            if (current is null)
            {
                return Task.FromResult(StepResult.Failure("Failed"));
            }

            context.Set("RegistrationCode", current.RegistrationCode);
            // RegistrationName is set only when a custom description exists; otherwise any earlier
            // value is left in place.
            if (current.CustomDescription is not null)
            {
                context.Set("RegistrationName", current.CustomDescription);
            }

            return Task.FromResult(StepResult.Success("Succeeded"));
        }
    }
}
