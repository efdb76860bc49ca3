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
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService
{
    /// <summary>
    /// View model for the Increase Disk Size action surface. Shows the root and user volume
    /// sizes the INCREASE_VOLUME_SIZE action offers and executes the increase via
    /// WorkspaceSelfService.IncreaseRootVolumeSize/IncreaseUserVolumeSize.
    /// </summary>
    internal sealed class IncreaseDiskSizeViewModel : INotifyPropertyChanged
    {
        private readonly WorkspaceSelfService _workspaceSelfService;
        private readonly Func<WorkSpaceSelfServiceRequestContext> _workspaceSelfServiceRequestFactory;
        private readonly ILogger _logger;
        private readonly DateTime? _rootAvailableUtc;
        private readonly DateTime? _userAvailableUtc;
        private readonly ILocalizationManager _localization = LocalizationManager.Instance;
        private bool _isExecuting;
        private string? _resultMessage;
        private bool _isResultSuccess;

        public string? RootVolumeSizeInGib { get; }
        /// <summary>Null when no root volume increase is offered.</summary>
        public string? NewRootVolumeSizeInGib { get; }
        public string? UserVolumeSizeInGib { get; }
        /// <summary>Null when no user volume increase is offered.</summary>
        public string? NewUserVolumeSizeInGib { get; }

        public bool CanConfirm =>
            (!string.IsNullOrEmpty(NewRootVolumeSizeInGib) || !string.IsNullOrEmpty(NewUserVolumeSizeInGib)) &&
            !IsExecuting;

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
            RootVolumeSizeInGib = info?.RootVolumeSizeInGib;
            NewRootVolumeSizeInGib = info?.NewRootVolumeSizeInGib;
            UserVolumeSizeInGib = info?.UserVolumeSizeInGib;
            NewUserVolumeSizeInGib = info?.NewUserVolumeSizeInGib;
            _rootAvailableUtc = info?.IncreaseRootVolumeSizeAvailableUtcTime;
            _userAvailableUtc = info?.IncreaseUserVolumeSizeAvailableUtcTime;

            logger.Info("[SelfService] IncreaseDiskSize broker data — Root: {Root} -> {NewRoot}, User: {User} -> {NewUser}",
                RootVolumeSizeInGib ?? "", NewRootVolumeSizeInGib ?? "", UserVolumeSizeInGib ?? "", NewUserVolumeSizeInGib ?? "");
        }

        /// <summary>
        /// Increases each offered volume whose cooldown has passed, root first; stops at the
        /// first failure.
        /// </summary>
        public async Task<(bool Success, string Message)> ConfirmAsync()
        {
            var increases = new List<(string Volume, string NewSize, Func<WorkspaceIncreaseVolumeSizeRequest, Task<WorkspaceSelfServiceResult>> Send)>();
            var cooldowns = new List<DateTime>();
            AddIfAvailable("Root", NewRootVolumeSizeInGib, _rootAvailableUtc, _workspaceSelfService.IncreaseRootVolumeSize);
            AddIfAvailable("User", NewUserVolumeSizeInGib, _userAvailableUtc, _workspaceSelfService.IncreaseUserVolumeSize);

            if (increases.Count == 0)
            {
                return cooldowns.Count > 0
                    ? (false, string.Format(_localization.GetString("SELF_SERVICE_COOLDOWN_MESSAGE"), cooldowns.Min().ToLocalTime().ToString("g")))
                    : (false, _localization.GetString("SELF_SERVICE_INVALID_SELECTION"));
            }

            IsExecuting = true;
            try
            {
                foreach (var (volume, newSize, send) in increases)
                {
                    var request = BrokerEndpointResolver.CreateRequest<WorkspaceIncreaseVolumeSizeRequest>(_workspaceSelfServiceRequestFactory);
                    request.NewVolumeSize = newSize;

                    _logger.Info("[SelfService] Executing IncreaseVolumeSize — Volume: {Volume}, NewSize: {NewSize}, ResourceId: '{ResourceId}'",
                        volume, newSize, request.ResourceId);
                    var result = await send(request);
                    if (!result.Succeeded)
                    {
                        _logger.Error("[SelfService] IncreaseVolumeSize ({Volume}) failed — ErrorCode: {ErrorCode}, Message: {Message}",
                            volume, result.ErrorCode, result.ErrorMessage);
                        return (false, _localization.GetString("SELF_SERVICE_ACTION_FAILED"));
                    }
                }

                _logger.Info("[SelfService] IncreaseVolumeSize succeeded");
                return (true, _localization.GetString("SELF_SERVICE_INCREASE_DISK_SIZE_SUCCESS"));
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

            void AddIfAvailable(string volume, string? newSize, DateTime? availableUtc,
                Func<WorkspaceIncreaseVolumeSizeRequest, Task<WorkspaceSelfServiceResult>> send)
            {
                if (string.IsNullOrEmpty(newSize))
                {
                    return;
                }
                if (availableUtc is { } until && DateTime.UtcNow < until)
                {
                    cooldowns.Add(until);
                    return;
                }
                increases.Add((volume, newSize, send));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
