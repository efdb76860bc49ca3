/*
 * Turns a broker resource into a WorkspaceInfo and runs self-service actions on a workspace.
 * ExtractWorkspaceInfo first copies the resource details. It then reads the authorized
 * INCREASE_VOLUME_SIZE and CHANGE_COMPUTE_TYPE actions for pending sizes, compute types and
 * availability times, and finally asks the optional device and session providers for their data.
 * Each public action method builds its own user-input object and passes it, with an action type
 * and an operation name, to ExecuteWorkspaceSelfServiceAction. That method validates the request,
 * calls the gateway inside a metric scope, and turns any exception into a failed result instead of
 * throwing.
 */
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.PerformResourceAction;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using ILogger = Amazon.CalmeNix.ILogger;

namespace EUCRemoteDesktopLib.Services.Impl;

internal class WorkspaceSelfServiceImpl : WorkspaceSelfService
{
    private readonly IWorkSpacesBrokerGateway _workSpacesBrokerGateway;
    private readonly ILogger _logger;
    private readonly IMetricsSink? _metricsSink;
    private readonly IDeviceIdentityProvider? _deviceIdentityProvider;
    private readonly ISessionHistoryProvider? _sessionHistoryProvider;

    /// <summary>
    /// The gateway and logger are required and checked. The metrics sink and both providers may be
    /// null. When a provider is null, ExtractWorkspaceInfo skips the device ID or session step, and
    /// a null sink is passed to MetricScope as null.
    /// </summary>
    public WorkspaceSelfServiceImpl(IWorkSpacesBrokerGateway workSpacesBrokerGateway, ILogger logger, IMetricsSink? metricsSink = null, IDeviceIdentityProvider? deviceIdentityProvider = null, ISessionHistoryProvider? sessionHistoryProvider = null)
    {
        ThrowIf.Argument.IsNull(workSpacesBrokerGateway, nameof(workSpacesBrokerGateway));
        ThrowIf.Argument.IsNull(logger, nameof(logger));

        _workSpacesBrokerGateway = workSpacesBrokerGateway;
        _logger = logger;
        _metricsSink = metricsSink;
        _deviceIdentityProvider = deviceIdentityProvider;
        _sessionHistoryProvider = sessionHistoryProvider;
    }

    /// <inheritdoc />
    public WorkspaceInfo? ExtractWorkspaceInfo(StreamableResource? resource)
    {
        if (resource == null)
        {
            return null;
        }

        ResourceDetails? detail = resource.ResourceDetails;
        // Missing details and a missing compute type both become "N/A", so computeType is never
        // null below and Contains can be called on it.
        string? computeType = detail?.ComputeType ?? "N/A";
        // The short type is the text before the first hyphen: "Standard-Linux" gives "Standard". A
        // value with no hyphen, including the "N/A" default, gives "N/A".
        string? shortComputeType = computeType.Contains('-') ? computeType.Split('-')[0] : "N/A";

        // Detail fields are null when ResourceDetails is missing; ResourceType and Status come
        // from the resource itself through ToString.
        WorkspaceInfo wsInfo = new()
        {
            ResourceType = resource.ResourceType.ToString(),
            Protocol = resource.Protocol,
            WorkspaceId = resource.ResourceId,
            WorkspaceName = detail?.WorkSpaceName,
            IpAddress = detail?.IpAddress,
            Ipv6Address = detail?.Ipv6Address,
            CreationTime = detail?.CreationTime,
            WorkSpaceOperatingSystemType = detail?.WorkSpaceOperatingSystemType,
            WorkSpaceOperatingSystemName = detail?.WorkSpaceOperatingSystemName,
            Status = resource.WorkspaceState.ToString(),
            RunningMode = detail?.RunningMode,
            RootVolumeSizeInGib = detail?.RootVolumeSizeInGiB,
            UserVolumeSizeInGib = detail?.UserVolumeSizeInGiB,
            ComputeType = computeType,
            ShortComputeType = shortComputeType
        };

        // These only overwrite fields when a matching authorized action exists. Otherwise the new
        // sizes stay null and the compute lists stay empty, as set by the WorkspaceInfo
        // initializers.
        ExtractVolumeSizeInfo(wsInfo, resource.ActionsAuthorized);
        ExtractComputeTypeInfo(wsInfo, resource.ActionsAuthorized);

        if (_deviceIdentityProvider != null)
        {
            // A failing device provider is logged as a warning and leaves ClientDeviceId null, so
            // the workspace info is still returned.
            try
            {
                wsInfo.ClientDeviceId = _deviceIdentityProvider.GetDeviceUUID();
                _logger.Debug("ExtractWorkspaceInfo: ClientDeviceId={ClientDeviceId}", wsInfo.ClientDeviceId ?? "N/A");
            }
            catch (Exception ex)
            {
                _logger.Warning("ExtractWorkspaceInfo: Failed to get device ID: {Error}", ex.Message);
            }
        }

        if (_sessionHistoryProvider != null)
        {
            try
            {
                // Replaces the initializer's empty list. A null return is allowed and is logged as
                // a count of 0; if the provider throws, the empty list stays.
                wsInfo.RecentSessions = _sessionHistoryProvider.GetRecentSessions();
                _logger.Debug("ExtractWorkspaceInfo: RecentSessions count={Count}", wsInfo.RecentSessions?.Count ?? 0);
            }
            catch (Exception ex)
            {
                _logger.Warning("ExtractWorkspaceInfo: Failed to get session history: {Error}", ex.Message);
            }
        }

        return wsInfo;
    }

    /// <summary>
    /// Error codes handed to each MetricScope that ExecuteWorkspaceSelfServiceAction opens.
    /// </summary>
    private static readonly ErrorCode[] KnownErrors =
    [
        ErrorCode.HttpClient3xxNetworkError,
        ErrorCode.HttpClient4xxNetworkError,
        ErrorCode.HttpClientSocketNetworkError,
        ErrorCode.HttpClientTimeoutError,
        ErrorCode.HttpClientUnknownNetworkError,
        ErrorCode.PCoIPNotSupported
    ];

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> Reboot(WorkspaceRebootRequest request)
    {
        // Reboot reuses the running-mode input shape, carrying the enum name "REBOOT" as
        // NewRunningMode.
        SwitchRunningModeUserInput userInput = new()
        {
            NewRunningMode = PerformResourceActionType.REBOOT.ToString()
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "Reboot", PerformResourceActionType.REBOOT, userInput);
    }

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> Rebuild(WorkspaceRebuildRequest request)
    {
        // Same input shape as Reboot, carrying "REBUILD".
        SwitchRunningModeUserInput userInput = new()
        {
            NewRunningMode = PerformResourceActionType.REBUILD.ToString()
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "Rebuild", PerformResourceActionType.REBUILD, userInput);
    }

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> SwitchRunningMode(WorkspaceSwitchRunningModeRequest request)
    {
        // A null request gives an empty mode here and then fails inside the try of
        // ExecuteWorkspaceSelfServiceAction, so it comes back as a failed result.
        SwitchRunningModeUserInput userInput = new()
        {
            NewRunningMode = request?.RunningMode.ToString() ?? ""
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "ModifyRunningMode", PerformResourceActionType.MODIFY_RUNNING_MODE_PROPERTIES, userInput);
    }

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> IncreaseRootVolumeSize(WorkspaceIncreaseVolumeSizeRequest request)
    {
        // Root and user volume increases share INCREASE_VOLUME_SIZE. Only the input type, which
        // carries either NewRootVolume or NewUserVolume, tells the gateway which volume to grow.
        IncreaseRootVolumeSizeUserInput userInput = new()
        {
            NewRootVolume = request?.NewVolumeSize ?? ""
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "IncreaseVolumeSize", PerformResourceActionType.INCREASE_VOLUME_SIZE, userInput);
    }

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> IncreaseUserVolumeSize(WorkspaceIncreaseVolumeSizeRequest request)
    {
        IncreaseUserVolumeSizeUserInput userInput = new()
        {
            NewUserVolume = request?.NewVolumeSize ?? ""
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "IncreaseVolumeSize", PerformResourceActionType.INCREASE_VOLUME_SIZE, userInput);
    }

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> UpgradeComputeType(WorkspaceChangeComputeTypeRequest request)
    {
        // Upgrade and downgrade share CHANGE_COMPUTE_TYPE and differ only in which input property
        // carries the new compute type.
        UpgradeComputeTypeUserInput userInput = new()
        {
            NewComputeUpgradeType = request?.NewComputeType ?? ""
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "ChangeComputeType", PerformResourceActionType.CHANGE_COMPUTE_TYPE, userInput);
    }

    /// <inheritdoc />
    public async Task<WorkspaceSelfServiceResult> DowngradeComputeType(WorkspaceChangeComputeTypeRequest request)
    {
        DowngradeComputeTypeUserInput userInput = new()
        {
            NewComputeDowngradeType = request?.NewComputeType ?? ""
        };

        return await ExecuteWorkspaceSelfServiceAction(request, "ChangeComputeType", PerformResourceActionType.CHANGE_COMPUTE_TYPE, userInput);
    }

    /// <summary>
    /// Executes a workspace self-service action with consistent error handling and logging.
    /// </summary>
    /// <typeparam name="TUserInput">The type of user input for the action</typeparam>
    /// <param name="request">The workspace request</param>
    /// <param name="operation">Operation name for metrics</param>
    /// <param name="actionType">The workspace action type</param>
    /// <param name="userInput">The user input for the action</param>
    /// <returns>The typed workspace result with error handling</returns>
    private async Task<WorkspaceSelfServiceResult> ExecuteWorkspaceSelfServiceAction<TUserInput>(
        WorkspaceSelfServiceRequest request,
        string operation,
        PerformResourceActionType actionType,
        TUserInput userInput) where TUserInput : class
    {
        // The scope is disposed on both the success and the failure path. It is marked by
        // SetSuccess only after a result is built, and by SetException in the catch.
        using var scope = new MetricScope(_metricsSink, operation, KnownErrors);

        try
        {
            _logger.Debug("ExecuteWorkspaceSelfServiceAction called for {0}", operation);

            // The null check and Validate run inside the try, so invalid input is returned as a
            // failed result and never thrown to the caller.
            ThrowIf.Argument.IsNull(request, nameof(request));
            request.Validate();

            WsBrokerPerformResourceActionResponse response = await _workSpacesBrokerGateway.PerformResourceAction(
                            actionType,
                            userInput,
                            request.ResourceId,
                            request.AuthToken,
                            request.Expiry,
                            request.SessionContext,
                            request.EndpointUrls,
                            request.ProxySettings
                        );

            // A missing response or ActionResult leaves ResultType null, but the call still counts
            // as a success for the metric scope.
            WorkspaceSelfServiceResult result = new(actionType)
            {
                ResultType = response?.ActionResult?.ResultType
            };
            scope.SetSuccess();

            return result;
        }
        catch (Exception exception)
        {
            // Only WorkspacesClientException carries a specific code; any other exception maps to
            // UnExpectedError.
            ErrorCode error = (exception is WorkspacesClientException wce) ? wce.ErrorCode : ErrorCode.UnExpectedError;
            // The failed result keeps the action type, the mapped error code and the original
            // exception for the caller.
            WorkspaceSelfServiceResult result = new(actionType, error, exception);

            _logger.Error("Error while calling {0}: (errorCode: {1}, errorMessage: {2})", operation, error, exception.Message);
            scope.SetException(exception);

            return result;
        }
    }

    /// <summary>
    /// Null or empty input gives null. Parsing uses the current culture. A string without an offset
    /// is taken as local time, while a string with an offset or Z is converted on parsing; either
    /// way the result is UTC. Unparsable text is logged as an error and gives null.
    /// </summary>
    private DateTime? TryParseDateTime(string? dateTimeString)
    {
        if (string.IsNullOrEmpty(dateTimeString)) return null;

        if (DateTime.TryParse(dateTimeString, out DateTime dateTimeValue))
        {
            return dateTimeValue.ToUniversalTime();
        }
        else
        {
            _logger.Error("Failed to parse datetime string: {0}", dateTimeString);
            return null;
        }
    }

    /// <summary>
    /// Uses the first authorized action whose ActionType equals "INCREASE_VOLUME_SIZE"; later
    /// duplicates are ignored. For each root or user input present, the first offered value becomes
    /// the new size: Values ["100", "175"] gives "100", and an empty or null list gives null. An
    /// absent input leaves both of its fields untouched.
    /// </summary>
    private void ExtractVolumeSizeInfo(WorkspaceInfo wsInfo, IEnumerable<ActionsAuthorized>? actionsAuthorized)
    {
        if (actionsAuthorized == null) return;

        ActionsAuthorized? increaseVolumeSizeAction = actionsAuthorized.FirstOrDefault(
            x => x.ActionType == PerformResourceActionType.INCREASE_VOLUME_SIZE.ToString()
        );

        if (increaseVolumeSizeAction == null) return;

        ActionUserInputItem? volumeInput = increaseVolumeSizeAction.ActionUserInput?.NewRootVolumeSizeInGib;
        if (volumeInput != null)
        {
            wsInfo.NewRootVolumeSizeInGib = (volumeInput.Values != null && volumeInput.Values.Any()) ? volumeInput.Values[0] : null;
            wsInfo.IncreaseRootVolumeSizeAvailableUtcTime = TryParseDateTime(volumeInput.AvailableTime);
        }

        ActionUserInputItem? userInput = increaseVolumeSizeAction.ActionUserInput?.NewUserVolumeSizeInGib;
        if (userInput != null)
        {
            wsInfo.NewUserVolumeSizeInGib = (userInput.Values != null && userInput.Values.Any()) ? userInput.Values[0] : null;
            wsInfo.IncreaseUserVolumeSizeAvailableUtcTime = TryParseDateTime(userInput.AvailableTime);
        }
    }

    /// <summary>
    /// Finds the first "CHANGE_COMPUTE_TYPE" action. A missing action or a missing input returns
    /// early and leaves the empty lists and null times already on wsInfo.
    /// </summary>
    private void ExtractComputeTypeInfo(WorkspaceInfo wsInfo, IEnumerable<ActionsAuthorized>? actionsAuthorized)
    {
        if (actionsAuthorized == null) return;

        ActionsAuthorized? changeComputeTypeAction = actionsAuthorized.FirstOrDefault(
            x => x.ActionType == PerformResourceActionType.CHANGE_COMPUTE_TYPE.ToString()
        );

        if (changeComputeTypeAction?.ActionUserInput == null) return;

        // Each direction is read on its own. A missing upgrade or downgrade item gives an empty
        // list and a null time for that direction, while the other direction is still filled.
        wsInfo.NewComputeDowngradeTypes = changeComputeTypeAction.ActionUserInput.NewComputeDowngradeType?.Values ?? [];
        wsInfo.NewComputeUpgradeTypes = changeComputeTypeAction.ActionUserInput.NewComputeUpgradeType?.Values ?? [];
        wsInfo.NewComputeUpgradeTypeAvailableUtcTime = TryParseDateTime(changeComputeTypeAction.ActionUserInput.NewComputeUpgradeType?.AvailableTime);
        wsInfo.NewComputeDowngradeTypeAvailableUtcTime = TryParseDateTime(changeComputeTypeAction.ActionUserInput.NewComputeDowngradeType?.AvailableTime);
    }
}
