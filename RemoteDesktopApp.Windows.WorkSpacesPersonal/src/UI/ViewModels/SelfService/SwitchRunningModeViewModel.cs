/*
 * Offers and performs a running mode switch for one workspace. The constructor parses the current
 * mode from the resource details and the offered modes from the MODIFY_RUNNING_MODE_PROPERTIES
 * action, then preselects the first mode that differs from the current one. ConfirmAsync rejects a
 * missing or unchanged selection and an action still in cooldown. It then sets IsExecuting while
 * it sends the switch and maps the broker's answer to a localized message. ResultMessage and
 * IsResultSuccess are left for the caller to set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService
{
    /// <summary>
    /// View model for the Switch Running Mode action surface. Offers the running modes the
    /// MODIFY_RUNNING_MODE_PROPERTIES action allows and executes the switch via
    /// WorkspaceSelfService.SwitchRunningMode.
    /// </summary>
    internal sealed class SwitchRunningModeViewModel : INotifyPropertyChanged
    {
        private const string ActionType = "MODIFY_RUNNING_MODE_PROPERTIES";

        /// <summary>
        /// The resource is kept so that FindAction re-reads the action's cooldown at confirm time
        /// rather than at construction.
        /// </summary>
        private readonly StreamableResource _resource;
        private readonly WorkspaceSelfService _workspaceSelfService;
        private readonly Func<WorkSpaceSelfServiceRequestContext> _workspaceSelfServiceRequestFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// Null when the resource's running mode is missing or matches no RunningMode member.
        /// </summary>
        private readonly RunningMode? _currentMode;
        private readonly ILocalizationManager _localization = LocalizationManager.Instance;
        private RunningMode? _selectedMode;
        private bool _isExecuting;
        private string? _resultMessage;
        private bool _isResultSuccess;

        /// <summary>
        /// The modes the broker offers; when it names none, every mode other than the current one.
        /// </summary>
        public List<RunningMode> Options { get; }

        public RunningMode? SelectedMode
        {
            get => _selectedMode;
            set
            {
                if (_selectedMode != value)
                {
                    _selectedMode = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(CanConfirm));
                }
            }
        }

        /// <summary>
        /// False while nothing is selected, while the selection equals the current mode, or while a
        /// request runs. ConfirmAsync repeats the first two checks.
        /// </summary>
        public bool CanConfirm => _selectedMode != null && _selectedMode != _currentMode && !IsExecuting;

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                _isExecuting = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanConfirm));
            }
        }

        public string? ResultMessage
        {
            get => _resultMessage;
            set
            {
                _resultMessage = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasResult));
            }
        }

        public bool IsResultSuccess
        {
            get => _isResultSuccess;
            set
            {
                _isResultSuccess = value;
                OnPropertyChanged();
            }
        }

        public bool HasResult => !string.IsNullOrEmpty(_resultMessage);

        public SwitchRunningModeViewModel(
            StreamableResource resource,
            WorkspaceSelfService selfService,
            Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger)
        {
            ThrowIf.Argument.IsNull(resource, nameof(resource));
            ThrowIf.Argument.IsNull(selfService, nameof(selfService));
            ThrowIf.Argument.IsNull(requestFactory, nameof(requestFactory));
            ThrowIf.Argument.IsNull(logger, nameof(logger));

            _resource = resource;
            _workspaceSelfService = selfService;
            _workspaceSelfServiceRequestFactory = requestFactory;
            _logger = logger;

            _currentMode = ParseMode(resource.ResourceDetails?.RunningMode);
            // A missing action or missing input yields an empty list, which leads to the fallback
            // below.
            var offered = FindAction()?.ActionUserInput?.NewRunningMode?.Values ?? new List<string>();
            // OfType drops names that parse to nothing, and Distinct drops repeats. For example, a
            // broker list of "ALWAYS_ON", "AlwaysOn" and an unknown name becomes a single entry,
            // provided the first two match one member.
            Options = offered.Select(ParseMode).OfType<RunningMode>().Distinct().ToList();
            if (Options.Count == 0)
            {
                // When the broker names no usable mode, every mode but the current one is offered.
                // If the current mode could not be parsed, that means every mode.
                Options = Enum.GetValues<RunningMode>().Where(m => m != _currentMode).ToList();
            }

            logger.Info("[SelfService] SwitchRunningMode broker data — CurrentMode: '{CurrentMode}', Offered: [{Offered}]",
                resource.ResourceDetails?.RunningMode ?? "", string.Join(", ", offered));

            // The dialog has no picker: the first mode other than the current one is the switch target.
            _selectedMode = Options.Cast<RunningMode?>().FirstOrDefault(m => m != _currentMode);
        }

        /// <summary>
        /// Executes the confirmed running mode switch via WorkspaceSelfService.
        /// </summary>
        public async Task<(bool Success, string Message)> ConfirmAsync()
        {
            if (_selectedMode == null)
            {
                return (false, _localization.GetString("SELF_SERVICE_INVALID_SELECTION"));
            }

            if (_selectedMode == _currentMode)
            {
                return (false, _localization.GetString("SELF_SERVICE_VALIDATION_NO_CHANGE"));
            }

            // The cooldown rule comes from ChangeComputeTypeViewModel.IsOnCooldown, given the
            // available time of the running mode input. When it reports a wait, the returned time
            // is shown in local time in the short "g" format.
            if (ChangeComputeTypeViewModel.IsOnCooldown(FindAction()?.ActionUserInput?.NewRunningMode?.AvailableTime, out var availableTime))
            {
                var localTime = availableTime.ToLocalTime().ToString("g");
                return (false, string.Format(_localization.GetString("SELF_SERVICE_COOLDOWN_MESSAGE"), localTime));
            }

            // This is set only after validation, so the early returns above leave it untouched.
            // The finally block clears it on success, refusal and exception alike.
            IsExecuting = true;
            try
            {
                var request = BrokerEndpointResolver.CreateRequest<WorkspaceSwitchRunningModeRequest>(_workspaceSelfServiceRequestFactory);
                // The null check at the top of the method makes .Value succeed here.
                request.RunningMode = _selectedMode.Value;

                _logger.Info("[SelfService] Executing SwitchRunningMode — NewMode: {Mode}, ResourceId: '{ResourceId}'",
                    request.RunningMode, request.ResourceId);
                var result = await _workspaceSelfService.SwitchRunningMode(request);

                if (result.Succeeded)
                {
                    _logger.Info("[SelfService] SwitchRunningMode succeeded");
                    return (true, _localization.GetString("SELF_SERVICE_SWITCH_RUNNING_MODE_SUCCESS"));
                }

                // Refusals and exceptions both give the generic failure text, and only the log
                // keeps the broker's error code.
                _logger.Error("[SelfService] SwitchRunningMode failed — ErrorCode: {ErrorCode}, Message: {Message}",
                    result.ErrorCode, result.ErrorMessage);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            catch (Exception ex)
            {
                _logger.Error("[SelfService] SwitchRunningMode exception — {Message}", ex.Message);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Matches the action type ignoring case. Returns null when the resource has no actions
        /// list or no such entry.
        /// </summary>
        private ActionsAuthorized? FindAction() => _resource.ActionsAuthorized?.Find(
            a => string.Equals(a.ActionType, ActionType, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// Accepts the broker's names ("ALWAYS_ON") and the display forms ("AlwaysOn").
        /// </summary>
        private static RunningMode? ParseMode(string? value)
        {
            // Underscores are removed from both sides and case is ignored. So "ALWAYS_ON",
            // "AlwaysOn" and "alwayson" all give the same member, if one of them matches a
            // member's name. Null input or no match gives null.
            var name = value?.Replace("_", "");
            return Enum.GetValues<RunningMode>()
                .Cast<RunningMode?>()
                .FirstOrDefault(m => string.Equals(m.ToString()!.Replace("_", ""), name, StringComparison.OrdinalIgnoreCase));
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
