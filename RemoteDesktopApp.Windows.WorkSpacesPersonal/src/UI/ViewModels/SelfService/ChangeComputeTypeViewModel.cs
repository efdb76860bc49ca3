/*
 * Builds a picker of compute types from the resource's authorized CHANGE_COMPUTE_TYPE action,
 * listing downgrade choices, then the current type, then upgrade choices, each split into a short
 * name and a description. The constructor reads the resource once to fill Options and preselect
 * the in-use entry. ConfirmAsync reads the same action data again to decide whether the chosen Id
 * is an upgrade or a downgrade and to check that direction's cooldown timestamp. It then sends a
 * change request through the self-service object and, on success outside a pre-session, broadcasts
 * a disconnect message. Bound UI follows state through PropertyChanged, and CanConfirm is
 * re-raised whenever the selection or the executing flag changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService
{
    /// <summary>
    /// View model for the Change Compute Type action surface.
    /// Displays available compute types from ActionsAuthorized AutoMitigate data
    /// and executes the change via WorkspaceSelfService.UpgradeComputeType/DowngradeComputeType.
    /// </summary>
    internal sealed class ChangeComputeTypeViewModel : INotifyPropertyChanged
    {
        private readonly StreamableResource _resource;
        private readonly WorkspaceSelfService _workspaceSelfService;
        /// <summary>
        /// Invoked through BrokerEndpointResolver.CreateRequest on each confirm, so every request
        /// gets a freshly built context; the logging below reads its ResourceId, endpoints, token,
        /// session and expiry.
        /// </summary>
        private readonly System.Func<WorkSpaceSelfServiceRequestContext> _workspaceSelfServiceRequestFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// When true, a successful change still returns the success tuple but sends no disconnect
        /// message.
        /// </summary>
        private readonly bool _isPreSession;
        private readonly List<string> _upgradeTypes;
        private readonly List<string> _downgradeTypes;
        /// <summary>
        /// Short name of the resource's current type, the text before its first '-'. It is compared
        /// case-insensitively with each option's Display, both to mark the in-use option and to
        /// block a confirm that would change nothing.
        /// </summary>
        private readonly string _currentComputeTypeDisplay;
        /// <summary>
        /// The constructor assigns this directly without raising PropertyChanged, because no
        /// binding exists yet at that point.
        /// </summary>
        private ComputeTypeOptionItem? _selectedOption;
        private string? _errorMessage;
        private bool _isExecuting;
        private string? _resultMessage;
        private bool _isResultSuccess;

        public string Title { get; }
        public string BodyText { get; }
        public string FootnoteText { get; }
        public bool HasFootnote => true;
        public string PrimaryButtonText { get; }
        public string CurrentComputeType { get; }
        public List<ComputeTypeOptionItem> Options { get; }

        public ComputeTypeOptionItem? SelectedOption
        {
            get => _selectedOption;
            set
            {
                // The comparison is by reference, so selecting the same item again raises nothing.
                // CanConfirm is raised as well because it reads the selection.
                if (_selectedOption != value)
                {
                    _selectedOption = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(CanConfirm));
                }
            }
        }

        /// <summary>
        /// Example: the current type "PERFORMANCE-GRITTY" gives the display "PERFORMANCE".
        /// Selecting an option whose Display is "performance" yields false, because the comparison
        /// ignores case, and so does any selection made while a request is running.
        /// </summary>
        public bool CanConfirm =>
            _selectedOption != null &&
            !string.Equals(_selectedOption.Display, _currentComputeTypeDisplay, System.StringComparison.OrdinalIgnoreCase) &&
            !IsExecuting;

        public bool IsExecuting
        {
            get => _isExecuting;
            set
            {
                // There is no equality guard, so every assignment raises both notifications,
                // including the reset done in ConfirmAsync's finally block.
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

        public ChangeComputeTypeViewModel(
            StreamableResource resource,
            WorkspaceSelfService selfService,
            System.Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger,
            bool isPreSession = false)
        {
            ThrowIf.Argument.IsNull(resource);
            ThrowIf.Argument.IsNull(selfService);
            ThrowIf.Argument.IsNull(requestFactory);
            ThrowIf.Argument.IsNull(logger);

            _resource = resource;
            _workspaceSelfService = selfService;
            _workspaceSelfServiceRequestFactory = requestFactory;
            _logger = logger;
            _isPreSession = isPreSession;

            // Populate localized strings
            Title = _localization.GetString("CHANGE_COMPUTE_TYPE_TITLE");
            BodyText = _localization.GetString("CHANGE_COMPUTE_TYPE_BODY");
            FootnoteText = _localization.GetString("CHANGE_COMPUTE_TYPE_FOOTNOTE");
            PrimaryButtonText = _localization.GetString("CHANGE_COMPUTE_TYPE_BUTTON");

            // Parse AutoMitigate data from broker response
            var autoMitigateAction = resource.ActionsAuthorized?.FirstOrDefault(
                a => string.Equals(a.ActionType, "CHANGE_COMPUTE_TYPE", StringComparison.OrdinalIgnoreCase));

            // Each list falls back to empty when the action, its user input or the list itself is
            // missing. In that case Options may hold only the current type, or nothing at all if
            // the current type is also empty.
            _upgradeTypes = autoMitigateAction?.ActionUserInput?.NewComputeUpgradeType?.Values ?? new List<string>();
            _downgradeTypes = autoMitigateAction?.ActionUserInput?.NewComputeDowngradeType?.Values ?? new List<string>();

            // Missing details give "", so the display becomes "" and no current entry is added to
            // the options.
            var fullComputeType = resource.ResourceDetails?.ComputeType ?? "";
            logger.Info("[SelfService] ChangeComputeType broker data — CurrentComputeType: '{CurrentType}', UpgradeTypes: [{Upgrades}], DowngradeTypes: [{Downgrades}]",
                fullComputeType,
                string.Join(", ", _upgradeTypes),
                string.Join(", ", _downgradeTypes));

            _currentComputeTypeDisplay = GetShortComputeType(fullComputeType);
            CurrentComputeType = _currentComputeTypeDisplay;

            // Build the options list: downgrade types, then current type, then upgrade types
            // Id = full ID for the request, Display = short name for UI
            var allOptionIds = new List<string>();
            // The order is downgrades, then current, then upgrades, and there is no deduplication.
            // An id that appears in two lists, or that matches the current type, produces repeated
            // entries.
            allOptionIds.AddRange(_downgradeTypes);
            if (!string.IsNullOrEmpty(fullComputeType))
            {
                allOptionIds.Add(fullComputeType);
            }
            allOptionIds.AddRange(_upgradeTypes);

            Options = new List<ComputeTypeOptionItem>();

            foreach (var optionId in allOptionIds)
            {
                var shortName = GetShortComputeType(optionId);
                var description = GetComputeTypeDescription(optionId);
                // In-use status is decided by short name, so every option sharing the current
                // prefix is marked. The preselection that follows uses Find, which takes the first
                // marked option, and that is normally a downgrade entry if one shares the prefix.
                bool isInUse = string.Equals(shortName, _currentComputeTypeDisplay, System.StringComparison.OrdinalIgnoreCase);
                Options.Add(new ComputeTypeOptionItem
                {
                    Id = optionId,
                    Display = shortName,
                    Description = description,
                    IsInUse = isInUse
                });
            }

            // Pre-select the current compute type for reference
            _selectedOption = Options.Find(o => o.IsInUse);
        }

        /// <summary>
        /// Executes the confirmed compute type change via WorkspaceSelfService.
        /// </summary>
        public async Task<(bool Success, string Message)> ConfirmAsync()
        {
            // Any earlier error is cleared before validation, so a failed guard does not leave a
            // stale error visible.
            ErrorMessage = null;

            // Both guards return before IsExecuting is set, so no request is built and no busy
            // state flickers.
            if (_selectedOption == null)
            {
                return (false, _localization.GetString("SELF_SERVICE_INVALID_SELECTION"));
            }

            if (string.Equals(_selectedOption.Display, _currentComputeTypeDisplay, System.StringComparison.OrdinalIgnoreCase))
            {
                return (false, _localization.GetString("SELF_SERVICE_VALIDATION_NO_CHANGE"));
            }

            // The action is read again here because the per-direction AvailableTime is not kept by
            // the constructor.
            var autoMitigateAction = _resource.ActionsAuthorized?.Find(
                a => string.Equals(a.ActionType, "CHANGE_COMPUTE_TYPE", StringComparison.OrdinalIgnoreCase));

            var upgrades = autoMitigateAction?.ActionUserInput?.NewComputeUpgradeType?.Values;
            var downgrades = autoMitigateAction?.ActionUserInput?.NewComputeDowngradeType?.Values;
            // Any Id not found in the upgrade list is treated as a downgrade. Example: "POWER",
            // listed under downgrades, gives isUpgrade false, so the downgrade AvailableTime is
            // checked and DowngradeComputeType is called.
            bool isUpgrade = upgrades != null && upgrades.Contains(_selectedOption.Id);

            var availableTimeStr = isUpgrade
                ? autoMitigateAction?.ActionUserInput?.NewComputeUpgradeType?.AvailableTime
                : autoMitigateAction?.ActionUserInput?.NewComputeDowngradeType?.AvailableTime;

            // While on cooldown, the caller gets a localized message containing the end time,
            // converted to local time and formatted with the current culture's short date/time
            // pattern "g". No request is sent.
            if (IsOnCooldown(availableTimeStr, out var availableTime))
            {
                var localTime = availableTime.ToLocalTime().ToString("g");
                return (false,
                    string.Format(_localization.GetString("SELF_SERVICE_COOLDOWN_MESSAGE"), localTime));
            }

            // Set before the await so CanConfirm is false while the call runs. The finally block
            // resets it on every return path from the try, including exceptions.
            IsExecuting = true;
            try
            {
                // The request carries the full Id such as "PERFORMANCE-GRITTY", not the short
                // Display shown in the list.
                var request = BrokerEndpointResolver.CreateRequest<WorkspaceChangeComputeTypeRequest>(_workspaceSelfServiceRequestFactory);
                request.NewComputeType = _selectedOption.Id;

                // Only the token's length is logged, never its value.
                _logger.Info("[SelfService] ChangeComputeType — SelectedOption.Id: '{OptionId}', IsUpgrade: {IsUpgrade}, ResourceId: '{ResourceId}', EndpointCount: {EndpointCount}, AuthTokenLength: {AuthLen}, SessionId: '{SessionId}'",
                    _selectedOption.Id,
                    isUpgrade,
                    request.ResourceId,
                    request.EndpointUrls?.Count ?? 0,
                    request.AuthToken?.Length ?? 0,
                    request.SessionContext?.SessionId ?? "(null)");
                _logger.Info("[SelfService] ChangeComputeType — InUpgradeList: {InUpgrade}, InDowngradeList: {InDowngrade}, Expiry: '{Expiry}'",
                    upgrades?.Contains(_selectedOption.Id) ?? false,
                    downgrades?.Contains(_selectedOption.Id) ?? false,
                    request.Expiry ?? "(null)");

                _logger.Info("[SelfService] Executing ChangeComputeType (will disconnect on success)");
                // The direction decided above picks between the two service calls; both take the
                // same request type.
                var result = isUpgrade
                    ? await _workspaceSelfService.UpgradeComputeType(request)
                    : await _workspaceSelfService.DowngradeComputeType(request);

                if (result.Succeeded)
                {
                    _logger.Info("[SelfService] ChangeComputeType succeeded — sending disconnect signal");
                    // Before a session there is no stream to tear down, so the disconnect
                    // broadcast is skipped.
                    if (!_isPreSession)
                    {
                        WeakReferenceMessenger.Default.Send(
                            new Messages.SelfServiceDisconnectMessage(new Messages.SelfServiceDisconnectInfo
                            {
                                ActionType = "ChangeComputeType",
                                StatusMessage = "Updating your WorkSpace compute type…"
                            }));
                    }
                    return (true, _localization.GetString("SELF_SERVICE_CHANGE_COMPUTE_SUCCESS"));
                }

                // Broker details go only to the log, and the caller gets the generic failure text.
                _logger.Error("[SelfService] ChangeComputeType failed — ErrorCode: {ErrorCode}, Message: {Message}",
                    result.ErrorCode, result.ErrorMessage);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            catch (System.Exception ex)
            {
                // Exceptions from building the request or from the service call are turned into
                // the same generic failure tuple instead of propagating.
                _logger.Error("[SelfService] ChangeComputeType exception — {Message}", ex.Message);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            finally
            {
                IsExecuting = false;
            }
        }

        /// <summary>
        /// Extracts just the compute type name (e.g., "PERFORMANCE" from "PERFORMANCE-GRITTY").
        /// </summary>
        private static string GetShortComputeType(string computeTypeFullString)
        {
            if (string.IsNullOrEmpty(computeTypeFullString))
            {
                return "";
            }

            // Example: "PERFORMANCE-GRITTY" gives "PERFORMANCE". A string without a dash is
            // returned whole, and "-X" gives "".
            return computeTypeFullString.Split('-')[0];
        }

        /// <summary>
        /// Extracts the description part (everything after the first '-').
        /// Returns empty string if there is no description.
        /// </summary>
        private static string GetComputeTypeDescription(string computeTypeFullString)
        {
            if (string.IsNullOrEmpty(computeTypeFullString) || !computeTypeFullString.Contains('-'))
            {
                return "";
            }

            // Only the first dash splits the string. For example, "A-B-C" gives "B-C" and
            // "PERFORMANCE-GRITTY" gives "GRITTY".
            var dashIndex = computeTypeFullString.IndexOf('-');
            return computeTypeFullString.Substring(dashIndex + 1);
        }

        /// <summary>
        /// Checks if an ISO timestamp is in the future (cooldown not yet expired).
        /// </summary>
        internal static bool IsOnCooldown(string? availableTimeStr, out DateTime availableTime)
        {
            // Stays MinValue whenever the method returns false; callers read it only on true.
            availableTime = DateTime.MinValue;

            if (string.IsNullOrEmpty(availableTimeStr))
            {
                return false;
            }

            // An unparseable timestamp is treated as no cooldown. TryParse uses the current
            // culture's formats.
            if (!DateTime.TryParse(availableTimeStr, out var parsed))
            {
                return false;
            }

            // A value parsed with an offset or "Z" comes back as local time and is converted to
            // UTC. A value without zone information is treated as local during the conversion.
            availableTime = parsed.ToUniversalTime();
            return DateTime.UtcNow < availableTime;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// One list entry: Id is the full string sent in the request, Display the part before the first
    /// dash, Description the rest, and IsInUse marks options matching the current short name.
    /// Properties are init-only, so entries never change after construction.
    /// </summary>
    internal sealed class ComputeTypeOptionItem
    {
        public string Id { get; init; } = "";
        public string Display { get; init; } = "";
        public string Description { get; init; } = "";
        public bool IsInUse { get; init; }
    }
}
