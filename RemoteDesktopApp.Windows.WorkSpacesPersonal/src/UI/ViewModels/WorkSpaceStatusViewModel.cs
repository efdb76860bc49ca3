/*
 * Drives a status screen while a workspace finishes an action: StartPollingAsync resets the bound
 * flags, replaces the cancellation source and runs PollUntilHealthyAsync, which waits a fixed
 * interval before each broker GetResources call and inspects the first resource returned. Status
 * text comes from the workspace state only until the first elapsed-time threshold passes; after
 * that, time-based messages take over. Polling ends when the workspace is healthy with no pending
 * actions, on an error state, on timeout, after too many consecutive exceptions, or on
 * cancellation. StartPollingAsync, Cancel and Dispose all act on the single _cts field.
 */
using Amazon.CalmeNix;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// ViewModel for the workspace status polling screen.
/// Polls the broker via GetResources every <see cref="PollIntervalMs"/> ms
/// until the workspace is Healthy, then raises <see cref="ReadyToReconnect"/>.
/// Progress updates are driven by both polling results and time-based elapsed thresholds.
/// </summary>
public partial class WorkSpaceStatusViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// The delay runs before each request, so the first GetResources call happens about 15 seconds
    /// after polling starts.
    /// </summary>
    private const int PollIntervalMs = 15000;
    /// <summary>
    /// Only exceptions count toward this limit, and only a non-empty result resets the count;
    /// failed or empty results neither add to it nor clear it.
    /// </summary>
    private const int MaxConsecutiveErrors = 5;
    /// <summary>
    /// The timeout is checked only at the top of each loop, before the delay, so polling can run up
    /// to one interval plus request time past 300000 ms; the 30-second wait after success is not
    /// covered by it.
    /// </summary>
    private const int PollTimeoutMs = 300000; // 5 minutes

    // Time-based message thresholds (ms)
    private const int Message1MinMs = 60000;   // 1:00
    private const int Message2MinMs = 120000;  // 2:00
    private const int Message3MinMs = 180000;  // 3:00
    /// <summary>
    /// Thresholds are compared once per loop, so each message appears at the first check at or
    /// after its threshold, not at the exact time.
    /// </summary>
    private const int Message4MinMs = 240000;  // 4:00

    private readonly IServiceFactory _serviceFactory;
    private readonly IEndpointBuilder _endpointBuilder;
    private readonly ISettingsService _settingsService;
    private readonly ILogger _logger;
    private readonly ILocalizationManager _localization = LocalizationManager.Instance;
    /// <summary>
    /// Each StartPollingAsync call replaces this source; Cancel only cancels it, while the next
    /// start or Dispose also disposes it.
    /// </summary>
    private CancellationTokenSource? _cts;

    [ObservableProperty]
    private string _title = "";

    [ObservableProperty]
    private string _statusMessage = "";

    /// <summary>
    /// Starts true so the view shows the polling state before StartPollingAsync runs.
    /// </summary>
    [ObservableProperty]
    private bool _isPolling = true;

    [ObservableProperty]
    private bool _isComplete;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string? _errorMessage;

    /// <summary>
    /// Raised at most once per run, only after the healthy result and a further 30-second wait that
    /// cancellation can cut short.
    /// </summary>
    public event EventHandler? ReadyToReconnect;

    public WorkSpaceStatusViewModel(
        IServiceFactory serviceFactory,
        IEndpointBuilder endpointBuilder,
        ISettingsService settingsService,
        ILogger logger)
    {
        ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
        ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
        ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
        ThrowIf.Argument.IsNull(logger, nameof(logger));

        _serviceFactory = serviceFactory;
        _endpointBuilder = endpointBuilder;
        _settingsService = settingsService;
        _logger = logger;
    }

    /// <summary>
    /// Starts polling the broker until the workspace status is Healthy, then raises <see cref="ReadyToReconnect"/>.
    /// The session id and token of <paramref name="authenticateResult"/> authorize the polling requests.
    /// </summary>
    public async Task StartPollingAsync(
        string actionType,
        string statusMessage,
        string registrationCode,
        AuthenticateResult authenticateResult,
        string? resolvedRegionKey = null)
    {
        Title = actionType;
        StatusMessage = statusMessage;
        IsPolling = true;
        IsComplete = false;
        HasError = false;

        // Cancels any run still in progress before creating the source for this run.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = new CancellationTokenSource();

        try
        {
            await PollUntilHealthyAsync(registrationCode, authenticateResult, resolvedRegionKey, _cts.Token);
        }
        catch (OperationCanceledException)
        {
            // Reached when Cancel, Dispose or a restart cancels the token during a delay, or when
            // the poll loop rethrows a cancellation.
            _logger.Info("[WorkSpaceStatus] Polling cancelled");
            IsPolling = false;
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-poll try block, such as creating the service or
            // resolving endpoints.
            _logger.Error("[WorkSpaceStatus] Polling failed: {Error}", ex.Message);
            HasError = true;
            ErrorMessage = ex.Message;
            IsPolling = false;
        }
    }

    /// <summary>
    /// The toolkit's source generator exposes this method to the view as CancelCommand.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        _cts?.Cancel();
        IsPolling = false;
    }

    private async Task PollUntilHealthyAsync(
        string registrationCode,
        AuthenticateResult authenticateResult,
        string? resolvedRegionKey,
        CancellationToken ct)
    {
        var resourceConfigService = _serviceFactory.CreateResourceConfigService(_logger);
        // A null result becomes an empty list so the request can still be built.
        var endpointUrls = BrokerEndpointResolver.Resolve(registrationCode, _endpointBuilder, _logger, "StatusPolling", resolvedRegionKey)
            ?? new List<GenericEndpoint>();
        int consecutiveErrors = 0;
        // TickCount64 is a monotonic millisecond counter, so changes to the system clock do not
        // affect elapsed time.
        long pollStartTime = Environment.TickCount64;
        int lastMessageLevel = 0; // 0=initial, 1=60s, 2=120s, 3=180s, 4=240s

        while (!ct.IsCancellationRequested)
        {
            long elapsedMs = Environment.TickCount64 - pollStartTime;

            // Check polling timeout
            if (elapsedMs > PollTimeoutMs)
            {
                _logger.Error("[WorkSpaceStatus] Polling timed out after {TimeoutMs}ms", PollTimeoutMs);
                HasError = true;
                ErrorMessage = _localization.GetString("SELF_SERVICE_ACTION_FAILED");
                IsPolling = false;
                return;
            }

            // Update progress message based on elapsed time
            UpdateTimeBasedMessage(elapsedMs, ref lastMessageLevel);

            // Cancellation during this delay throws outside the inner try and goes straight back
            // to StartPollingAsync.
            await Task.Delay(PollIntervalMs, ct);

            try
            {
                var request = new GetResourcesRequest
                {
                    ClientVersion = BrokerEndpointResolver.GetProductVersion<WorkSpaceStatusViewModel>(),
                    EndpointUrls = endpointUrls,
                    ProxySettings = _settingsService.GetConnectionSettings(),
                    SessionId = authenticateResult.SuccessDetails?.SessionContext?.SessionId,
                    AuthToken = authenticateResult.SuccessDetails?.Value,
                };

                var result = await resourceConfigService.GetResources(request);

                // Such results are retried without counting as errors, so only the timeout or
                // cancellation ends a run that keeps getting no resources.
                if (result is null || !result.Succeeded || result.Response is null || result.Response.Count == 0)
                {
                    _logger.Warning("[WorkSpaceStatus] GetResources returned no resources — retrying");
                    continue;
                }

                // Only the first resource is inspected, even when more are returned.
                var resource = result.Response[0];
                consecutiveErrors = 0;
                var state = resource.WorkspaceState;
                // A null PendingActions list counts as no pending actions.
                var hasPendingActions = resource.PendingActions?.Any() == true;

                _logger.Info(
                    "[WorkSpaceStatus] Poll result — State: {State}, HasPending: {HasPending}",
                    state, hasPendingActions);

                // Update progress message based on workspace state
                if (lastMessageLevel == 0)
                {
                    // State-based text is applied only until a time-based message has been shown,
                    // so it never replaces a later time-based message.
                    UpdateStatusFromState(state);
                }

                // Check for error states
                if (state is WorkspaceState.WORKSPACE_STATE_ADMIN_MAINTENANCE
                          or WorkspaceState.WORKSPACE_STATE_SUSPENDED
                          or WorkspaceState.WORKSPACE_STATE_TERMINATED
                          or WorkspaceState.WORKSPACE_STATE_TERMINATING)
                {
                    // These states end polling at once; the state's enum value is formatted into
                    // the localized template.
                    HasError = true;
                    ErrorMessage = string.Format(
                        _localization.GetString("STATUS_ERROR_STATE"), state);
                    IsPolling = false;
                    break;
                }

                // Healthy and no pending actions → ready to reconnect
                if (state == WorkspaceState.WORKSPACE_STATE_HEALTHY && !hasPendingActions)
                {
                    // A healthy workspace that still has pending actions keeps being polled.
                    _logger.Info("[WorkSpaceStatus] Workspace is healthy, ready to reconnect");
                    IsPolling = false;
                    IsComplete = true;
                    StatusMessage = _localization.GetString("STATUS_RECONNECTING");
                    // Cancelling during this wait throws to the handler below, so ReadyToReconnect
                    // is not raised even though IsComplete is already true.
                    await Task.Delay(TimeSpan.FromSeconds(30), ct);
                    ReadyToReconnect?.Invoke(this, EventArgs.Empty);
                    break;
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("[WorkSpaceStatus] Poll cancelled by user or timeout");
                // Rethrown so StartPollingAsync handles cancellation; this handler has to come
                // before the general one, because OperationCanceledException is also an Exception.
                throw;
            }
            catch (Exception ex)
            {
                // For example, with five failures in a row the count reaches 5, the check 5 >= 5
                // passes and polling stops after roughly 75 seconds of intervals.
                consecutiveErrors++;
                _logger.Warning(
                    "[WorkSpaceStatus] Poll error ({Count}/{Max}): {Error}",
                    consecutiveErrors, MaxConsecutiveErrors, ex.Message);

                if (consecutiveErrors >= MaxConsecutiveErrors)
                {
                    _logger.Error("[WorkSpaceStatus] Max consecutive errors reached — stopping poll");
                    HasError = true;
                    ErrorMessage = _localization.GetString("SELF_SERVICE_ACTION_FAILED");
                    IsPolling = false;
                    break;
                }
            }
        }
    }

    private void UpdateTimeBasedMessage(long elapsedMs, ref int lastMessageLevel)
    {
        // Thresholds are tested from highest to lowest, so a call that skips past several goes
        // straight to the highest one; for example, elapsedMs 130000 with level 0 sets level 2 and
        // never shows the level 1 message.
        if (elapsedMs >= Message4MinMs && lastMessageLevel < 4)
        {
            lastMessageLevel = 4;
            StatusMessage = _localization.GetString("STATUS_TAKING_LONGER");
        }
        else if (elapsedMs >= Message3MinMs && lastMessageLevel < 3)
        {
            lastMessageLevel = 3;
            StatusMessage = _localization.GetString("STATUS_GETTING_CLOSER");
        }
        else if (elapsedMs >= Message2MinMs && lastMessageLevel < 2)
        {
            lastMessageLevel = 2;
            StatusMessage = _localization.GetString("STATUS_ALMOST_THERE");
        }
        else if (elapsedMs >= Message1MinMs && lastMessageLevel < 1)
        {
            lastMessageLevel = 1;
            StatusMessage = _localization.GetString("STATUS_STILL_WORKING");
        }
    }

    private void UpdateStatusFromState(WorkspaceState state)
    {
        // Any state not listed keeps the current message.
        StatusMessage = state switch
        {
            WorkspaceState.WORKSPACE_STATE_REBOOTING  => _localization.GetString("STATUS_REBOOTING"),
            WorkspaceState.WORKSPACE_STATE_REBUILDING => _localization.GetString("STATUS_REBUILDING"),
            WorkspaceState.WORKSPACE_STATE_UPDATING   => _localization.GetString("STATUS_UPDATING"),
            WorkspaceState.WORKSPACE_STATE_PENDING    => _localization.GetString("STATUS_PENDING"),
            WorkspaceState.WORKSPACE_STATE_STARTING   => _localization.GetString("STATUS_RESUMING"),
            _                         => StatusMessage
        };
    }

    public void Dispose()
    {
        // Cancelling here ends any running poll, and setting the field to null makes a later
        // Cancel do nothing.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;
    }
}
