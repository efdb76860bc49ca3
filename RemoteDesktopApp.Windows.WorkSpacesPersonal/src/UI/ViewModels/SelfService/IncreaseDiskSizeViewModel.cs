/*
 * Offers a disk size increase for one workspace. The constructor reads the current and offered
 * sizes and their available times once, through ExtractWorkspaceInfo, and then picks the starting
 * volume. IncreaseUserVolume switches the target, and CanConfirm follows the target and
 * IsExecuting. ConfirmAsync checks the offered size and the cooldown, sets IsExecuting while it
 * sends one request, and maps the broker's answer to a localized message. Nothing in the class
 * writes ResultMessage or IsResultSuccess, so the caller sets them from that answer.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService
{
    /// <summary>
    /// View model for the Increase Disk Size action surface. Shows the root and user volume
    /// sizes the INCREASE_VOLUME_SIZE action offers and executes the increase of one of them via
    /// WorkspaceSelfService.IncreaseRootVolumeSize/IncreaseUserVolumeSize.
    /// </summary>
    internal sealed class IncreaseDiskSizeViewModel : INotifyPropertyChanged
    {
        private readonly WorkspaceSelfService _workspaceSelfService;
        private readonly Func<WorkSpaceSelfServiceRequestContext> _workspaceSelfServiceRequestFactory;
        private readonly ILogger _logger;
        /// <summary>
        /// This is the earliest UTC time the broker allows the next root increase. Null means
        /// ConfirmAsync applies no wait.
        /// </summary>
        private readonly DateTime? _rootAvailableUtc;
        private readonly DateTime? _userAvailableUtc;
        private readonly ILocalizationManager _localization = LocalizationManager.Instance;
        private bool _increaseUserVolume;
        private bool _isExecuting;
        private string? _resultMessage;
        private bool _isResultSuccess;

        public string? RootVolumeSizeInGib { get; }
        /// <summary>Null when no root volume increase is offered.</summary>
        public string? NewRootVolumeSizeInGib { get; }
        public string? UserVolumeSizeInGib { get; }
        /// <summary>Null when no user volume increase is offered.</summary>
        public string? NewUserVolumeSizeInGib { get; }

        /// <summary>
        /// The broker takes one volume per request: false increases the root volume, true the user
        /// volume. Starts on the root volume unless only the user volume is offered.
        /// </summary>
        public bool IncreaseUserVolume
        {
            get => _increaseUserVolume;
            set
            {
                _increaseUserVolume = value;
                OnPropertyChanged();
                // CanConfirm depends on which volume is selected, so bindings re-read it on each
                // change.
                OnPropertyChanged(nameof(CanConfirm));
            }
        }

        /// <summary>
        /// True only when the selected volume has an offered size and no request is running. For
        /// example, with only a root size offered it is true while IncreaseUserVolume is false and
        /// false after switching to the user volume.
        /// </summary>
        public bool CanConfirm =>
            !string.IsNullOrEmpty(_increaseUserVolume ? NewUserVolumeSizeInGib : NewRootVolumeSizeInGib) && !IsExecuting;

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
                // HasResult is derived from this message, so its change is raised here too.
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

        public IncreaseDiskSizeViewModel(
            StreamableResource resource,
            WorkspaceSelfService selfService,
            Func<WorkSpaceSelfServiceRequestContext> requestFactory,
            ILogger logger)
        {
            ThrowIf.Argument.IsNull(resource, nameof(resource));
            ThrowIf.Argument.IsNull(selfService, nameof(selfService));
            ThrowIf.Argument.IsNull(requestFactory, nameof(requestFactory));
            ThrowIf.Argument.IsNull(logger, nameof(logger));

            _workspaceSelfService = selfService;
            _workspaceSelfServiceRequestFactory = requestFactory;
            _logger = logger;

            // The library reads the offered sizes and their available times from ActionsAuthorized.
            var info = selfService.ExtractWorkspaceInfo(resource);
            // When info is null, every size and time stays null. CanConfirm is then false, and
            // ConfirmAsync returns the invalid-selection message.
            RootVolumeSizeInGib = info?.RootVolumeSizeInGib;
            NewRootVolumeSizeInGib = info?.NewRootVolumeSizeInGib;
            UserVolumeSizeInGib = info?.UserVolumeSizeInGib;
            NewUserVolumeSizeInGib = info?.NewUserVolumeSizeInGib;
            _rootAvailableUtc = info?.IncreaseRootVolumeSizeAvailableUtcTime;
            _userAvailableUtc = info?.IncreaseUserVolumeSizeAvailableUtcTime;
            // For example, a null root offer with a user offer of "100" starts on the user volume.
            // When both offers are null the value stays false.
            _increaseUserVolume = string.IsNullOrEmpty(NewRootVolumeSizeInGib) && !string.IsNullOrEmpty(NewUserVolumeSizeInGib);

            logger.Info("[SelfService] IncreaseDiskSize broker data — Root: {Root} -> {NewRoot}, User: {User} -> {NewUser}",
                RootVolumeSizeInGib ?? "", NewRootVolumeSizeInGib ?? "", UserVolumeSizeInGib ?? "", NewUserVolumeSizeInGib ?? "");
        }

        /// <summary>
        /// Executes the increase of the selected volume to its offered size via WorkspaceSelfService.
        /// </summary>
        public async Task<(bool Success, string Message)> ConfirmAsync()
        {
            // This repeats CanConfirm's size check, so a call made while CanConfirm is false still
            // ends without a request.
            var newSize = _increaseUserVolume ? NewUserVolumeSizeInGib : NewRootVolumeSizeInGib;
            if (string.IsNullOrEmpty(newSize))
            {
                return (false, _localization.GetString("SELF_SERVICE_INVALID_SELECTION"));
            }

            var availableUtc = _increaseUserVolume ? _userAvailableUtc : _rootAvailableUtc;
            // A time still in the future blocks the request. For example, an available time of
            // 14:00 UTC checked at 13:30 UTC returns the cooldown message, showing 14:00 converted
            // to local time in the short "g" format. A past or null time lets the request through.
            if (availableUtc is { } until && DateTime.UtcNow < until)
            {
                return (false, string.Format(_localization.GetString("SELF_SERVICE_COOLDOWN_MESSAGE"), until.ToLocalTime().ToString("g")));
            }

            // Setting this before the await turns CanConfirm false, so a second confirm cannot
            // start while this one runs. The finally block clears it on every path after this
            // point.
            IsExecuting = true;
            try
            {
                // The request is built from the injected context factory, and only the target size
                // is set here. The same request type serves both volumes.
                var request = BrokerEndpointResolver.CreateRequest<WorkspaceIncreaseVolumeSizeRequest>(_workspaceSelfServiceRequestFactory);
                request.NewVolumeSize = newSize;

                _logger.Info("[SelfService] Executing IncreaseVolumeSize — UserVolume: {UserVolume}, NewSize: {NewSize}, ResourceId: '{ResourceId}'",
                    _increaseUserVolume, newSize, request.ResourceId);
                var result = _increaseUserVolume
                    ? await _workspaceSelfService.IncreaseUserVolumeSize(request)
                    : await _workspaceSelfService.IncreaseRootVolumeSize(request);

                if (result.Succeeded)
                {
                    _logger.Info("[SelfService] IncreaseVolumeSize succeeded");
                    return (true, _localization.GetString("SELF_SERVICE_INCREASE_DISK_SIZE_SUCCESS"));
                }

                // A broker refusal and a thrown exception both return the same generic failure
                // text. Only the log tells them apart, and it records the error code for a
                // refusal.
                _logger.Error("[SelfService] IncreaseVolumeSize failed — ErrorCode: {ErrorCode}, Message: {Message}",
                    result.ErrorCode, result.ErrorMessage);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            catch (Exception ex)
            {
                _logger.Error("[SelfService] IncreaseVolumeSize exception — {Message}", ex.Message);
                return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
            }
            finally
            {
                IsExecuting = false;
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
