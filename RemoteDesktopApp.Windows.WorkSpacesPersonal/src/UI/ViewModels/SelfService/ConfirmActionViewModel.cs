/*
 * Drives the confirmation dialog for the reboot and rebuild self-service actions; instances come
 * only from ForReboot and ForRebuild, since the constructor is private, and these fix the
 * localization keys, the destructive flag and the action type. Text properties store keys and
 * resolve them on every read, and a weak subscription to the localization manager re-raises them
 * on a language change, also re-formatting any cooldown message. ForRebuild also reads the
 * resource's REBUILD authorization and, if its available time lies ahead, seeds a cooldown
 * ResultMessage. ConfirmAsync branches on the action type, sends the matching request, and on
 * success outside a pre-session broadcasts a disconnect message, while CanConfirm combines the
 * executing flag with the required checkbox.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService
{
    /// <summary>
    /// View model for rendering a confirmation surface for Reboot or Rebuild.
    /// Executes the action via WorkspaceSelfService and sends a streaming
    /// disconnect signal on success.
    /// </summary>
    internal sealed class ConfirmActionViewModel : INotifyPropertyChanged
    {
        private readonly string _titleKey;
        private readonly string _bodyTextKey;
        private readonly string? _warningKey;
        private readonly string _primaryButtonKey;
        private readonly List<string> _bulletPointKeys;
        private readonly string? _checkboxKey;
        /// <summary>
        /// Holds the formatted local end time so the cooldown message can be rebuilt in a new
        /// language. It stays null when there is no cooldown.
        /// </summary>
        private string? _cooldownEndLocalTime;
        private bool _isCheckboxChecked;
        private bool _isExecuting;
        private string? _resultMessage;
        private bool _isResultSuccess;
        private string? _errorMessage;

        /// <summary>
        /// Set by the factories to "REBOOT" or "REBUILD". ConfirmAsync compares it with ==, which
        /// is exact and case-sensitive.
        /// </summary>
        private readonly string _actionType;
        private readonly WorkspaceSelfService _workspaceSelfService;
        private readonly System.Func<WorkSpaceSelfServiceRequestContext> _workspaceSelfServiceRequestFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// When true, a successful action returns success but sends no disconnect message.
        /// </summary>
        private readonly bool _isPreSession;

        /// <summary>
        /// The key is looked up on each read, so after a language change only a notification is
        /// needed to refresh the bound text.
        /// </summary>
        public string Title => _localization.GetString(_titleKey);
        public string BodyText => _localization.GetString(_bodyTextKey);
        /// <summary>
        /// Both warning properties depend only on whether a key was given; both factories supply
        /// one.
        /// </summary>
        public string? WarningText => _warningKey != null ? _localization.GetString(_warningKey) : null;
        public bool HasWarning => _warningKey != null;
        public string PrimaryButtonText => _localization.GetString(_primaryButtonKey);

        public bool IsDestructive { get; }

        /// <summary>
        /// Localized bullet points for destructive confirmation (e.g., Rebuild).
        /// </summary>
        public List<string> BulletPoints => _bulletPointKeys.ConvertAll(_localization.GetString);
        /// <summary>
        /// BulletPoints returns a new list on each read by passing every key through GetString.
        /// HasBulletPoints counts keys, so it does not depend on language.
        /// </summary>
        public bool HasBulletPoints => _bulletPointKeys.Count > 0;

        /// <summary>
        /// Localized checkbox label for destructive confirmation (e.g., Rebuild).
        /// </summary>
        public string? CheckboxText => _checkboxKey != null ? _localization.GetString(_checkboxKey) : null;
        /// <summary>
        /// When true, CanConfirm also requires IsCheckboxChecked; only the rebuild factory sets a
        /// checkbox key.
        /// </summary>
        public bool HasCheckbox => _checkboxKey != null;

        /// <summary>
        /// Whether the required checkbox has been checked (buttons disabled until checked).
        /// </summary>
        public bool IsCheckboxChecked
        {
            get => _isCheckboxChecked;
            set
            {
                // There is no equality guard, so each assignment raises the property and
                // CanConfirm.
                _isCheckboxChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(CanConfirm));
            }
        }

        /// <summary>
        /// CanConfirm is true when not executing and (no checkbox required, or checkbox is checked).
        /// </summary>
        public bool CanConfirm => !IsExecuting && (!HasCheckbox || IsCheckboxChecked);

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                // CanConfirm is re-raised because it reads this flag; ConfirmAsync sets the flag
                // true and later false around the call.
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

        /// <summary>
        /// An empty message counts as no result, the same as null.
        /// </summary>
        public bool HasResult => !string.IsNullOrEmpty(_resultMessage);

        public string? ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                // Notifies only when the value actually changes, and HasError is raised alongside
                // it.
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_errorMessage);

        private readonly ILocalizationManager _localization = LocalizationManager.Instance;

        private ConfirmActionViewModel(
            string titleKey,
            string bodyTextKey,
            string primaryButtonKey,
            string? warningKey,
            bool isDestructive,
            string actionType,
            WorkspaceSelfService selfService,
            System.Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger,
            bool isPreSession,
            List<string>? bulletPointKeys = null,
            string? checkboxKey = null)
        {
            // Only the services and logger are checked; the keys and action type come from the two
            // factories.
            ThrowIf.Argument.IsNull(selfService);
            ThrowIf.Argument.IsNull(requestFactory);
            ThrowIf.Argument.IsNull(logger);

            _titleKey = titleKey;
            _bodyTextKey = bodyTextKey;
            _primaryButtonKey = primaryButtonKey;
            _warningKey = warningKey;
            IsDestructive = isDestructive;
            // A null bullet list becomes empty, so HasBulletPoints is false for reboot.
            _bulletPointKeys = bulletPointKeys ?? new List<string>();
            _checkboxKey = checkboxKey;

            _actionType = actionType;
            _workspaceSelfService = selfService;
            _workspaceSelfServiceRequestFactory = requestFactory;
            _logger = logger;
            _isPreSession = isPreSession;

            // PropertyChangedEventManager keeps only a weak reference to this handler, so the
            // subscription does not keep the view model alive. The empty property name subscribes
            // to all property changes.
            PropertyChangedEventManager.AddHandler(_localization, OnLocalizationChanged, string.Empty);
        }

        private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only reacts when the name is null or empty, or "Item[]", the name raised for indexer
            // changes. Other manager property changes are ignored.
            if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "Item[]")
            {
                return;
            }

            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(BodyText));
            OnPropertyChanged(nameof(WarningText));
            OnPropertyChanged(nameof(PrimaryButtonText));
            OnPropertyChanged(nameof(BulletPoints));
            OnPropertyChanged(nameof(CheckboxText));

            // Re-format the cooldown result message with the new language
            if (_cooldownEndLocalTime != null)
            {
                // Setting ResultMessage raises ResultMessage and HasResult. Example: a cooldown
                // ending at "3/4/2025 2:30 PM" is reinserted unchanged into the newly translated
                // template, so only the surrounding text changes.
                ResultMessage = string.Format(
                    _localization.GetString("SELF_SERVICE_COOLDOWN_MESSAGE"),
                    _cooldownEndLocalTime);
            }
        }

        /// <summary>
        /// Creates a Reboot confirmation surface.
        /// </summary>
        public static ConfirmActionViewModel ForReboot(
            WorkspaceSelfService selfService,
            System.Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger,
            bool isPreSession = false)
        {
            // Reboot is non-destructive, with a warning but no bullets or checkbox, so CanConfirm
            // depends only on IsExecuting.
            return new ConfirmActionViewModel(
                titleKey: "REBOOT_WORKSPACE_TITLE",
                bodyTextKey: "REBOOT_WORKSPACE_BODY",
                primaryButtonKey: "REBOOT_WORKSPACE_BUTTON",
                warningKey: "REBOOT_WORKSPACE_WARNING",
                isDestructive: false,
                actionType: "REBOOT",
                selfService: selfService,
                requestFactory: requestFactory,
                logger: logger,
                isPreSession: isPreSession);
        }

        /// <summary>
        /// Creates a Rebuild confirmation surface.
        /// Rebuild is destructive — shows bullet list and a required checkbox.
        /// </summary>
        public static ConfirmActionViewModel ForRebuild(
            WorkspaceSelfService selfService,
            System.Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger,
            bool isPreSession = false,
            StreamableResource? resource = null)
        {
            // These three keys become the bullet list. The checkbox key below makes HasCheckbox
            // true, so CanConfirm stays false until the box is checked.
            var bulletKeys = new List<string>
            {
                "REBUILD_WORKSPACE_BULLET_APPS",
                "REBUILD_WORKSPACE_BULLET_SETTINGS",
                "REBUILD_WORKSPACE_BULLET_DATA"
            };

            var vm = new ConfirmActionViewModel(
                titleKey: "REBUILD_WORKSPACE_TITLE",
                bodyTextKey: "REBUILD_WORKSPACE_BODY",
                primaryButtonKey: "REBUILD_WORKSPACE_BUTTON",
                warningKey: "REBUILD_WORKSPACE_WARNING",
                isDestructive: true,
                actionType: "REBUILD",
                selfService: selfService,
                requestFactory: requestFactory,
                logger: logger,
                isPreSession: isPreSession,
                bulletPointKeys: bulletKeys,
                checkboxKey: "REBUILD_WORKSPACE_CHECKBOX");

            // Check cooldown from broker-provided ActionsAuthorized data
            var rebuildAction = resource?.ActionsAuthorized?.Find(
                a => string.Equals(a.ActionType, "REBUILD", StringComparison.OrdinalIgnoreCase));
            // A null resource or a missing REBUILD action leaves this null, which IsOnCooldown
            // treats as no cooldown.
            var availableTimeStr = rebuildAction?.AvailableTime;
            if (IsOnCooldown(availableTimeStr, out var availableTime))
            {
                // Converted to local time and formatted with the current culture's short date/time
                // pattern "g".
                var localTime = availableTime.ToLocalTime().ToString("g");
                // Stored so OnLocalizationChanged can format the message again when the language
                // changes.
                vm._cooldownEndLocalTime = localTime;
                vm.IsResultSuccess = false;
                // Uses the same singleton that the instance's _localization field is initialized
                // from.
                vm.ResultMessage = string.Format(
                    LocalizationManager.Instance.GetString("SELF_SERVICE_COOLDOWN_MESSAGE"),
                    localTime);
            }

            return vm;
        }

        /// <summary>
        /// Executes the confirmed action. Calls WorkspaceSelfService, and on success
        /// sends a streaming disconnect signal.
        /// </summary>
        public async Task<(bool Success, string Message)> ConfirmAsync()
        {
            // A second call made while the first is still awaiting returns the in-progress message
            // without sending another request.
            if (_isExecuting)
            {
                return (false, _localization.GetString("SELF_SERVICE_ACTION_IN_PROGRESS"));
            }

            // The busy flag is set first so bound buttons disable at once; the finally block
            // clears it on every exit from the try.
            IsExecuting = true;
            ErrorMessage = null;

            try
            {
                // Each branch builds its own request type through the factory and returns from
                // inside, so at most one action runs per call.
                if (_actionType == "REBOOT")
                {
                    var request = BrokerEndpointResolver.CreateRequest<WorkspaceRebootRequest>(_workspaceSelfServiceRequestFactory);
                    _logger.Info("[SelfService] Executing Reboot (will disconnect on success)");
                    var result = await _workspaceSelfService.Reboot(request);

                    if (result.Succeeded)
                    {
                        _logger.Info("[SelfService] Reboot succeeded — sending disconnect signal");
                        if (!_isPreSession)
                        {
                            // The status text is localized when sent, in whatever language is
                            // active at that moment.
                            WeakReferenceMessenger.Default.Send(
                                new SelfServiceDisconnectMessage(new SelfServiceDisconnectInfo
                                {
                                    ActionType = "Reboot",
                                    StatusMessage = _localization.GetString("STATUS_REBOOTING")
                                }));
                        }
                        return (true, _localization.GetString("SELF_SERVICE_REBOOT_SUCCESS"));
                    }

                    _logger.Error("[SelfService] Reboot failed — ErrorCode: {ErrorCode}, Message: {Message}",
                        result.ErrorCode, result.ErrorMessage);
                    return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
                }

                // Same flow as reboot, but with the rebuild request, service call, status key and
                // success key.
                if (_actionType == "REBUILD")
                {
                    var request = BrokerEndpointResolver.CreateRequest<WorkspaceRebuildRequest>(_workspaceSelfServiceRequestFactory);
                    _logger.Info("[SelfService] Executing Rebuild (will disconnect on success)");
                    var result = await _workspaceSelfService.Rebuild(request);

                    if (result.Succeeded)
                    {
                        _logger.Info("[SelfService] Rebuild succeeded — sending disconnect signal");
                        if (!_isPreSession)
                        {
                            WeakReferenceMessenger.Default.Send(
                                new SelfServiceDisconnectMessage(new SelfServiceDisconnectInfo
                                {
                                    ActionType = "Rebuild",
                                    StatusMessage = _localization.GetString("STATUS_REBUILDING")
                                }));
                        }
                        return (true, _localization.GetString("SELF_SERVICE_REBUILD_SUCCESS"));
                    }

                    _logger.Error("[SelfService] Rebuild failed — ErrorCode: {ErrorCode}, Message: {Message}",
                        result.ErrorCode, result.ErrorMessage);
                    return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
                }

                // Reached only for an action type other than the two handled above; it is logged
                // and reported as a generic failure.
                _logger.Error("[SelfService] Unexpected action type: {ActionType}", _actionType);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            catch (System.Exception ex)
            {
                // Exceptions from request creation or the service call become the generic failure
                // tuple, with only the message logged.
                _logger.Error("[SelfService] {ActionType} exception — {Message}", _actionType, ex.Message);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Checks if an ISO timestamp is in the future (cooldown not yet expired).
        /// </summary>
        private static bool IsOnCooldown(string? availableTimeStr, out DateTime availableTime)
        {
            // Stays MinValue whenever the method returns false; ForRebuild reads it only on true.
            availableTime = DateTime.MinValue;

            if (string.IsNullOrEmpty(availableTimeStr))
            {
                return false;
            }

            // Empty or unparseable text counts as no cooldown. TryParse uses the current culture's
            // formats.
            if (!DateTime.TryParse(availableTimeStr, out var parsed))
            {
                return false;
            }

            // An offset or "Z" value is parsed as local time and then converted back to UTC, while
            // a value without a zone is treated as local. The cooldown holds only while the
            // current UTC time is earlier.
            availableTime = parsed.ToUniversalTime();
            return DateTime.UtcNow < availableTime;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's property name, so setters call this with no
        /// argument and dependent properties pass nameof explicitly.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
