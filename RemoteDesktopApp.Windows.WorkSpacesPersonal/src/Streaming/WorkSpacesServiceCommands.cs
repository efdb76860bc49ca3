/*
 * Exposes the in-session menu commands for a WorkSpaces Personal session. Ending, logging out and
 * terminating are reported unavailable and do nothing. Self-service availability is read from the
 * resource's authorized actions, and running an action hands it to a SelfServiceOrchestrator built
 * in in-session mode. Settings and Send Logs both open the shared SettingsPresenter, the latter on
 * its Logging tab. Each dialog path either uses the caller's showDialog callback or runs on the
 * WPF UI dispatcher, and returns quietly when no application dispatcher exists.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using DcvWpf;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming
{
    /// <summary>
    /// IServiceCommands implementation for WorkSpaces Personal that provides
    /// self-service actions and settings availability based on the workspace resource.
    /// </summary>
    internal sealed class WorkSpacesServiceCommands : IServiceCommands
    {
        private readonly StreamableResource _resource;
        private readonly SelfServiceOrchestrator _orchestrator;
        private readonly SettingsPresenter _settingsPresenter;
        private readonly ILogger _logger;
        /// <summary>
        /// May be null; it is passed on as given to the orchestrator and to MenuClickMetrics.
        /// </summary>
        private readonly IMetricsSink? _metricsSink;

        public event Action<string>? ThemeChangeRequested;
        public event Action<string>? LanguageChangeRequested;

        public WorkSpacesServiceCommands(
            StreamableResource resource,
            WorkspaceSelfService selfService,
            Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger,
            SettingsPresenter settingsPresenter,
            IMetricsSink? metricsSink = null)
        {
            // metricsSink is the only optional dependency and is not checked.
            ThrowIf.Argument.IsNull(resource, nameof(resource));
            ThrowIf.Argument.IsNull(selfService, nameof(selfService));
            ThrowIf.Argument.IsNull(requestFactory, nameof(requestFactory));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNull(settingsPresenter, nameof(settingsPresenter));

            _resource = resource;
            // These commands serve the running session, so the orchestrator works in in-session mode.
            _orchestrator = new SelfServiceOrchestrator(resource, selfService, requestFactory, logger, isPreSession: false, metricsSink: metricsSink);
            _settingsPresenter = settingsPresenter;
            _logger = logger;
            _metricsSink = metricsSink;

            // The forwarding lambdas read this class's events at raise time, so subscribers added
            // after construction still receive them. Because the handlers capture this object, the
            // presenter holds a reference to it.
            _settingsPresenter.ThemeChangeRequested += theme => ThemeChangeRequested?.Invoke(theme);
            _settingsPresenter.LanguageChangeRequested += locale => LanguageChangeRequested?.Invoke(locale);
        }

        // ── Session controls ────────────────────────────────────────

        /// <summary>
        /// End session is not offered here — always returns false.
        /// </summary>
        public bool IsEndSessionAvailable => false;

        /// <summary>
        /// No-op.
        /// </summary>
        public Task EndSessionAsync() => Task.CompletedTask;

        /// <summary>
        /// Log out is not offered here — always returns false.
        /// </summary>
        public bool IsLogOutAvailable => false;

        /// <summary>
        /// No-op.
        /// </summary>
        public Task LogOutAsync() => Task.CompletedTask;

        // ── Unsupported actions ─────────────────────────────────────

        /// <summary>
        /// WorkSpaces Personal does not support terminate session — always returns false.
        /// </summary>
        public bool IsTerminateSessionAvailable => false;

        /// <summary>
        /// WorkSpaces Personal does not support terminate session.
        /// </summary>
        public Task TerminateSessionAsync() => Task.CompletedTask;

        // ── Self-service ────────────────────────────────────────────

        /// <summary>
        /// Checks if the specified self-service action is authorized by the workspace resource.
        /// </summary>
        public bool IsSelfServiceActionAllowed(WorkspaceSelfServiceAction action)
        {
            // The enum is turned into the service's upper-case action type, for example Reboot
            // becomes "REBOOT". That type is then compared, ignoring case, against each authorized
            // entry.
            string actionType = MapToActionType(action);
            var actions = _resource.ActionsAuthorized;
            // A null list means no action is allowed; an empty list also yields false through Any.
            if (actions == null) return false;
            return actions.Any(a =>
                string.Equals(a.ActionType, actionType, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Shows the dialog for the specified self-service action.
        /// </summary>
        public async Task ExecuteSelfServiceActionAsync(
            WorkspaceSelfServiceAction action,
            Action<Window>? showDialog = null)
        {
            // With a caller-supplied callback, the orchestrator is called directly on the current
            // thread, with no dispatcher hop.
            if (showDialog != null)
            {
                _orchestrator.ShowDialog(action, showDialog);
            }
            else
            {
                var dispatcher = System.Windows.Application.Current?.Dispatcher;
                // With no WPF Application object, no dialog is shown and no error is raised.
                if (dispatcher == null) return;

                if (dispatcher.CheckAccess())
                {
                    _orchestrator.ShowDialog(action, null);
                }
                else
                {
                    // Awaiting InvokeAsync waits until the call has run on the UI thread.
                    await dispatcher.InvokeAsync(() => _orchestrator.ShowDialog(action, null));
                }
            }
        }

        // ── Settings ────────────────────────────────────────────────

        /// <summary>
        /// Settings dialog is available for WorkSpaces Personal.
        /// </summary>
        public bool IsSettingsAvailable => true;

        public async Task OpenSettingsAsync(Action<Window>? showDialog = null)
        {
            if (showDialog != null)
            {
                // The null second argument requests no particular tab, unlike SendLogsAsync, which
                // passes "Logging".
                await _settingsPresenter.Show(showDialog, null);
                return;
            }

            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null) return;

            if (dispatcher.CheckAccess())
            {
                await _settingsPresenter.Show(null, null);
            }
            else
            {
                // InvokeAsync<Task> yields an operation whose result is Show's Task. The first
                // await obtains that Task from the UI thread, and the second waits for Show itself
                // to finish. A single await would return before the dialog flow completes.
                await await dispatcher.InvokeAsync<Task>(() => _settingsPresenter.Show(null, null));
            }
        }

        public bool IsSendLogsAvailable => true;

        public async Task SendLogsAsync(Action<Window>? showDialog = null)
        {
            // Emitted before any dialog logic, so the click is recorded even when no dispatcher
            // exists and nothing opens. The metric name used is OpenSettings.
            MenuClickMetrics.Emit(_metricsSink, "OpenSettings");
            _logger.Info("[WorkSpacesServiceCommands] SendLogsAsync -- opening Settings on the Logging tab");
            if (showDialog != null)
            {
                // Uses the same three-way dispatch as OpenSettingsAsync, with "Logging" as the tab
                // to open.
                await _settingsPresenter.Show(showDialog, "Logging");
                return;
            }

            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher == null) return;

            if (dispatcher.CheckAccess())
            {
                await _settingsPresenter.Show(null, "Logging");
            }
            else
            {
                await await dispatcher.InvokeAsync<Task>(() => _settingsPresenter.Show(null, "Logging"));
            }
        }

        // ── Helpers ─────────────────────────────────────────────────

        private static string MapToActionType(WorkspaceSelfServiceAction action) => action switch
        {
            WorkspaceSelfServiceAction.Reboot => "REBOOT",
            WorkspaceSelfServiceAction.Rebuild => "REBUILD",
            WorkspaceSelfServiceAction.ModifyRunningModeProperties => "MODIFY_RUNNING_MODE_PROPERTIES",
            WorkspaceSelfServiceAction.ChangeComputeType => "CHANGE_COMPUTE_TYPE",
            WorkspaceSelfServiceAction.IncreaseVolumeSize => "INCREASE_VOLUME_SIZE",
            _ => ""
        };
    }
}
