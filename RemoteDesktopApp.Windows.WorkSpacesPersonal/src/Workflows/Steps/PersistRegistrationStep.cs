using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using EUCRemoteDesktopLib.Models.Responses;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Persists the freshly-onboarded registration code (and resolved region key +
    /// organization name when GetAuthInfo returned them) to the registration store.
    /// Persist failures are swallowed so a transient DB write issue never blocks
    /// the user from connecting to a workspace.
    /// </summary>
    public class PersistRegistrationStep : IWorkflowStep
    {
        /// <summary>
        /// Registration store used for both the duplicate lookup and the save.
        /// </summary>
        private readonly IRegistrationStore _store;

        public PersistRegistrationStep(IRegistrationStore store)
        {
            _store = store;
        }

        public string Name => "PersistRegistration";

        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            var regCode = context.Get<string>("RegistrationCode");

            try
            {
                // An already stored code returns at once, so its saved region key, org name and
                // name are never overwritten.
                var existing = await _store.GetByCodeAsync(regCode).ConfigureAwait(false);
                if (existing != null)
                {
                    return StepResult.Success("Succeeded");
                }
            }
            catch
            {
                // Best-effort lookup — if GetByCodeAsync throws, fall through to save.
            }

            // A code that gives no region key is saved with an empty string rather than null.
            var regionKey = ResolveRegionKey(context, regCode);

            string? orgName = null;
            if (context.TryGet("GetAuthInfoResult", out GetAuthInfoResult? authInfo))
            {
                orgName = authInfo!.OrgName;
            }

            string? name = null;
            // The name may be null when the registration page had no name submitted.
            context.TryGet<string>("RegistrationName", out name);

            try
            {
                await _store.SaveRegistrationCodeAsync(regCode, regionKey, orgName, name).ConfigureAwait(false);
            }
            catch
            {
                // Best-effort save — a failed write never blocks the connect flow.
            }

            return StepResult.Success("Succeeded");
        }

        private static string ResolveRegionKey(IWorkflowContext context, string regCode)
        {
            // The region key from GetAuthInfo wins over one parsed from the code; blank values
            // fall through to the parser.
            if (context.TryGet("ResolvedRegionKey", out string? resolved)
                && !string.IsNullOrWhiteSpace(resolved))
            {
                return resolved;
            }

            return RegistrationCodeParser.GetRegionKey(regCode) ?? string.Empty;
        }
    }
}
