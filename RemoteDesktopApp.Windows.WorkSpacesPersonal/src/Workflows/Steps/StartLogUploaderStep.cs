/*
 * Starts the log uploader with the registration code, organization name and admin upload flag from
 * the workflow context. For non-SSO sessions with a saved user name, it then stores that name if
 * RememberMe is on for the registration. The save runs in a finally block, so it is attempted even
 * when starting the uploader throws. Any exception from the context reads, the start or the save
 * is logged by the outer catch, and the step returns success in every case.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

using Amazon.CalmeNix;

using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Responses;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps
{
    /// <summary>
    /// Workflow step that starts the <see cref="LogUploaderOrchestrator"/>
    /// and remembers the username when RememberMe is enabled. Always succeeds.
    /// </summary>
    internal sealed class StartLogUploaderStep : IWorkflowStep
    {
        private readonly LogUploaderOrchestrator _orchestrator;
        private readonly ILogger _logger;
        private readonly IRememberedUsernameService _rememberedUsernameService;

        /// <param name="orchestrator">The log uploader orchestrator to start.</param>
        /// <param name="logger">Logger.</param>
        /// <param name="rememberedUsernameService">Remembered username service.</param>
        public StartLogUploaderStep(LogUploaderOrchestrator orchestrator, ILogger logger, IRememberedUsernameService rememberedUsernameService)
        {
            ThrowIf.Argument.IsNull(orchestrator, nameof(orchestrator));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(rememberedUsernameService, nameof(rememberedUsernameService));

            _orchestrator = orchestrator;
            _rememberedUsernameService = rememberedUsernameService;
            _logger = logger;
        }

        /// <inheritdoc/>
        public string Name => "StartLogUploader";

        /// <inheritdoc/>
        public async Task<StepResult> ExecuteAsync(IWorkflowContext context, CancellationToken ct)
        {
            try
            {
                var regCode = context.Get<string>("RegistrationCode");
                // A missing GetAuthInfoResult or OrgName becomes an empty organization name rather
                // than null.
                var orgName = context.Get<GetAuthInfoResult>("GetAuthInfoResult")?.OrgName ?? "";
                var adminEnabled = context.GetLogUploadAdminEnabled();
                string? usernameString = null;
                // Both lookups are optional; the bool results are ignored, and the save condition
                // tests the values read.
                context.TryGet("ContextKeySavedUserName", out usernameString);
                context.TryGet("IsSsoSession", out bool isSsoSession);
                try
                {
                    StartLogUploader(regCode, orgName, adminEnabled);
                }
                finally
                {
                    // SSO sessions never store a user name, and blank or whitespace names are
                    // skipped.
                    if (!isSsoSession && !string.IsNullOrWhiteSpace(usernameString))
                    {
                        await SaveUsername(regCode, usernameString);
                    }
                }
            }
            catch (Exception ex)
            {
                // Best-effort: telemetry failure never blocks the connect flow.
                _logger.Error("[StartLogUploader] LogUploaderOrchestrator.Start threw: " + ex.Message);
            }

            // Reached on every path, so a telemetry or save failure does not fail the workflow.
            return StepResult.Success("Succeeded");
        }

        private void StartLogUploader(string regCode, string orgName, bool adminEnabled)
        {
            // Only BuildFailed is logged as an error; every other start result is logged at info
            // level.
            OrchestratorStartResult result = _orchestrator.Start(regCode, orgName, adminEnabled);
            var message = $"[{Name}] log uploader start: [StartResult={result}]";
            if (result == OrchestratorStartResult.BuildFailed)
            {
                _logger.Error(message);
            }
            else
            {
                _logger.Info(message);
            }
        }

        private async Task SaveUsername(string regCode, string username)
        {
            // RememberMe is looked up per registration code, so the setting for one registration
            // does not affect another.
            var isRememberMeEnabled = await _rememberedUsernameService.IsRememberMeEnabled(regCode);
            _logger.Debug("[{0}] RememberMe is {1} for regCode:{2}", Name, isRememberMeEnabled ? "enabled" : "disabled", regCode);

            if (isRememberMeEnabled && !string.IsNullOrWhiteSpace(username))
            {
                await _rememberedUsernameService.SaveUserName(regCode, username);
                _logger.Info("[{0}] username for regCode: {1} is remembered.", Name, regCode);
            }
        }
    }
}
