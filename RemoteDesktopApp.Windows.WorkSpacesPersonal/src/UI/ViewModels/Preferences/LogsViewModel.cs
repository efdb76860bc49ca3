/*
 * Backs the logs preferences page with an auto-upload toggle saved to settings, buttons that copy
 * the client ID and the latest reference code to the clipboard with brief feedback, and a Send
 * command that starts an on-demand upload through the orchestrator. Orchestrator state changes go
 * to the UI dispatcher, and ApplyState maps them onto the button state, status text and error
 * text. A success or failure starts a cooldown that blocks sending. When the cooldown elapses, or
 * the view model is disposed mid-cooldown, the orchestrator is reset to Idle, which clears the
 * page back to Ready. The availability passed in fixes which controls are enabled and which
 * tooltips show.
 */
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using System.Windows;

using AmazonOnDemandProgress = Amazon.CalmeNix.LogUploader.OnDemand.OnDemandUploadProgress;
using AmazonOnDemandPhase = Amazon.CalmeNix.LogUploader.OnDemand.OnDemandUploadPhase;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

public partial class LogsViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// How long, in milliseconds, the copied indicators stay true after a copy before being
    /// cleared.
    /// </summary>
    private const int CopyFeedbackDurationMs = 2000;

    private readonly ISettingsService _settingsService;
    private readonly OnDemandUploadOrchestrator _orchestrator;
    private readonly ILocalizationManager _localization;
    private readonly TimeSpan _cooldownDuration;
    private readonly IMetricsSink? _metricsSink;
    private readonly LogUploadAvailability _availability;
    /// <summary>
    /// Kept in a field so Dispose can unsubscribe the same delegate instance that the constructor
    /// added.
    /// </summary>
    private readonly Action<OnDemandUploadState> _stateChangedHandler;

    /// <summary>
    /// Owns the running cooldown delay; replaced on each new cooldown and cancelled by Dispose.
    /// </summary>
    private CancellationTokenSource? _cooldownCts;

    [ObservableProperty]
    private bool _autoUploadLogs;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSendLogs))]
    private SendLogsState _sendLogsState;

    [ObservableProperty]
    private string? _referenceCode;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private string? _errorMessage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanSendLogs))]
    private bool _isCooldownActive;

    [ObservableProperty]
    private string? _statusMessage;

    [ObservableProperty]
    private bool _clientIdCopied;

    [ObservableProperty]
    private bool _referenceCodeCopied;

    /// <summary>
    /// True when the auto-upload toggle should be interactable (upload available).
    /// </summary>
    public bool IsAutoUploadEnabled => _availability == LogUploadAvailability.Available;

    /// <summary>
    /// Tooltip explaining why the auto-upload toggle is disabled, if applicable.
    /// Null when the toggle is enabled.
    /// </summary>
    public string? ToggleDisabledMessage => _availability switch
    {
        LogUploadAvailability.AdminDisabled => _localization["LOGS_AUTO_UPLOAD_DISABLED_BY_ADMIN"],
        LogUploadAvailability.RegionNotSupported => _localization["LOGS_DISABLED_REGION_NOT_SUPPORTED"],
        LogUploadAvailability.NoRegistrationCode => _localization["LOGS_DISABLED_NO_REGCODE"],
        _ => null
    };

    /// <summary>True when ToggleDisabledMessage is not null.</summary>
    public bool HasToggleDisabledMessage => !string.IsNullOrEmpty(ToggleDisabledMessage);

    /// <summary>
    /// Tooltip explaining why the Send button is disabled, if applicable.
    /// Null when log upload is available.
    /// </summary>
    public string? SendDisabledMessage => _availability switch
    {
        LogUploadAvailability.NoRegistrationCode => _localization["LOGS_DISABLED_NO_REGCODE"],
        LogUploadAvailability.RegionNotSupported => _localization["LOGS_DISABLED_REGION_NOT_SUPPORTED"],
        _ => null
    };

    /// <summary>True when SendDisabledMessage is not null.</summary>
    public bool HasSendDisabledMessage => !string.IsNullOrEmpty(SendDisabledMessage);

    /// <summary>True when ErrorMessage is not null.</summary>
    public bool HasError => !string.IsNullOrEmpty(ErrorMessage);

    /// <summary>True when uploads are available (Available or AdminDisabled).</summary>
    private bool IsSendAvailable => _availability is LogUploadAvailability.Available or LogUploadAvailability.AdminDisabled;

    /// <summary>
    /// AdminDisabled still counts as send-available, so an admin can block automatic upload while
    /// manual sending still works. For example, Available with no cooldown and state Sent gives
    /// true, but during the cooldown after that success it is false.
    /// </summary>
    public bool CanSendLogs => IsSendAvailable && !IsCooldownActive && SendLogsState != SendLogsState.Uploading;

    public LogsViewModel(
        ISettingsService settingsService,
        string clientId,
        OnDemandUploadOrchestrator orchestrator,
        ILocalizationManager localization,
        TimeSpan cooldownDuration,
        LogUploadAvailability availability = LogUploadAvailability.Available,
        IMetricsSink? metricsSink = null)
    {
        _settingsService = settingsService;
        _orchestrator = orchestrator;
        _localization = localization;
        _cooldownDuration = cooldownDuration;
        _metricsSink = metricsSink;
        _availability = availability;
        // Auto-upload is only on when upload is available and the user enabled it.
        _autoUploadLogs = availability == LogUploadAvailability.Available && settingsService.Settings.AutoLogUpload;
        ClientId = clientId;

        // The current state is applied before subscribing so the page reflects an upload already
        // running or finished when it opens.
        _stateChangedHandler = OnOrchestratorStateChanged;
        ApplyState(orchestrator.CurrentState);
        orchestrator.StateChanged += _stateChangedHandler;
    }

    public string ClientId { get; }

    public void Dispose()
    {
        _orchestrator.StateChanged -= _stateChangedHandler;
        // Only an unfinished cooldown is cut short. Its cancellation makes StartCooldown return
        // early without resetting, so Dispose resets the orchestrator itself.
        if (IsCooldownActive && _cooldownCts is { IsCancellationRequested: false })
        {
            _cooldownCts.Cancel();
            _cooldownCts.Dispose();
            _cooldownCts = null;
            IsCooldownActive = false;
            _orchestrator.ResetToIdle();
        }
    }

    partial void OnAutoUploadLogsChanged(bool value)
    {
        _settingsService.Settings.AutoLogUpload = value;
        _settingsService.SaveAsync();
        MenuClickMetrics.EmitToggle(_metricsSink, "ChangeAutoLogUpload", value);
    }

    [RelayCommand]
    private async Task CopyClientId()
    {
        MenuClickMetrics.Emit(_metricsSink, "CopyClientId");
        Clipboard.SetText(ClientId);
        ClientIdCopied = true;
        // The flag is cleared after the delay; each click starts its own delay.
        await Task.Delay(CopyFeedbackDurationMs);
        ClientIdCopied = false;
    }

    [RelayCommand]
    private async Task CopyReferenceCode()
    {
        MenuClickMetrics.Emit(_metricsSink, "CopyReferenceCode");
        // Nothing is copied and no feedback shows when no reference code is held, though the
        // metric is still emitted.
        if (!string.IsNullOrEmpty(ReferenceCode))
        {
            Clipboard.SetText(ReferenceCode);
            ReferenceCodeCopied = true;
            await Task.Delay(CopyFeedbackDurationMs);
            ReferenceCodeCopied = false;
        }
    }

    [RelayCommand]
    private void SendLogs()
    {
        MenuClickMetrics.Emit(_metricsSink, "SendLogs");
        _orchestrator.StartUpload();
    }

    private void OnOrchestratorStateChanged(OnDemandUploadState state)
    {
        var app = Application.Current;
        // Bound properties are updated through the application's dispatcher when one exists;
        // without an application the state is applied on the calling thread.
        if (app is { Dispatcher: { } dispatcher })
        {
            dispatcher.BeginInvoke(() => ApplyState(state));
        }
        else
        {
            ApplyState(state);
        }
    }

    private void ApplyState(OnDemandUploadState state)
    {
        switch (state.Status)
        {
            case OnDemandUploadStatus.Idle:
                SendLogsState = SendLogsState.Ready;
                StatusMessage = null;
                ErrorMessage = null;
                break;

            case OnDemandUploadStatus.InProgress:
                SendLogsState = SendLogsState.Uploading;
                ErrorMessage = null;
                StatusMessage = FormatProgress(state.Progress);
                break;

            // Success keeps the reference code for copying and starts the cooldown, which later
            // resets the orchestrator to Idle and so returns the button to Ready.
            case OnDemandUploadStatus.Succeeded:
                SendLogsState = SendLogsState.Sent;
                ReferenceCode = state.Result?.ReferenceCode;
                StatusMessage = null;
                ErrorMessage = null;
                StartCooldown();
                break;

            case OnDemandUploadStatus.Failed:
                // A failure leaves the button Ready but clears any earlier reference code; the
                // cooldown still blocks a retry through CanSendLogs until it elapses.
                SendLogsState = SendLogsState.Ready;
                ErrorMessage = LocalizeError(state.ErrorMessage);
                StatusMessage = null;
                ReferenceCode = null;
                StartCooldown();
                break;

            // Cancellation starts no cooldown, so sending is allowed again at once.
            case OnDemandUploadStatus.Cancelled:
                SendLogsState = SendLogsState.Ready;
                StatusMessage = null;
                ErrorMessage = null;
                break;
        }
    }

    /// <summary>
    /// Localizes the orchestrator's error token (e.g. LOGS_UPLOAD_ERROR)
    /// for user display. Messages without a localization are passed through as-is.
    /// </summary>
    private string? LocalizeError(string? errorMessage)
    {
        if (string.IsNullOrEmpty(errorMessage))
            return null;

        // A result equal to the token is treated as having no translation, so the raw token is
        // shown.
        var localized = _localization[errorMessage];
        return localized != errorMessage ? localized : errorMessage;
    }

    private string? FormatProgress(AmazonOnDemandProgress? progress)
    {
        if (progress is null)
            return null;

        return progress.Phase switch
        {
            AmazonOnDemandPhase.Collecting =>
                _localization["LOGS_STATUS_COLLECTING"],
            AmazonOnDemandPhase.Compressing when progress.TotalFiles > 0 =>
                string.Format(_localization["LOGS_STATUS_COMPRESSING"], progress.ProcessedFiles, progress.TotalFiles),
            AmazonOnDemandPhase.Compressing =>
                _localization["LOGS_STATUS_COMPRESSING_UNKNOWN"],
            AmazonOnDemandPhase.Uploading =>
                null,
            _ => null
        };
    }

    /// <summary>
    /// Runs as fire-and-forget from ApplyState; a newer cooldown or Dispose cancels the pending
    /// delay.
    /// </summary>
    private async void StartCooldown()
    {
        // Cancelling the previous source makes its StartCooldown return early, so only the latest
        // cooldown clears IsCooldownActive and resets the orchestrator.
        _cooldownCts?.Cancel();
        _cooldownCts?.Dispose();
        _cooldownCts = new CancellationTokenSource();
        var token = _cooldownCts.Token;

        IsCooldownActive = true;
        try
        {
            await Task.Delay(_cooldownDuration, token);
        }
        catch (OperationCanceledException)
        {
            // A cancelled cooldown leaves IsCooldownActive and the orchestrator to whoever
            // cancelled it.
            return;
        }
        IsCooldownActive = false;
        // Once the cooldown has elapsed, return to Idle so the UI no longer
        // shows the post-attempt result (Sent / Ready-with-error).
        _orchestrator.ResetToIdle();
    }
}
