using Amazon.CalmeNix.LogUploader.OnDemand;
using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Orchestrates on-demand log upload for the UI layer.
/// Thread-safe: StartUpload / Cancel can be called from STA thread;
/// CurrentState is readable from any thread.
/// </summary>
public sealed class OnDemandUploadOrchestrator
{
    /// <summary>Sentinel passed as <see cref="OnDemandUploadState.ErrorMessage"/>
    /// when no live upload service is available (the factory threw
    /// or returned null).</summary>
    internal const string NotSignedInErrorKey = "LOGS_ERROR_NOT_SIGNED_IN";

    /// <summary>
    /// The factory is called on every StartUpload, so each upload gets a new uploader. Null or a
    /// throw both mean no service is available.
    /// </summary>
    private readonly Func<OnDemandLogUploader?> _uploaderFactory;
    private readonly ILogUploaderLogger _logger;
    private readonly IMetricsSink? _metricsSink;
    private readonly object _gate = new();
    private CancellationTokenSource? _cts;
    private Task? _runningTask;

    public OnDemandUploadState CurrentState { get; private set; } = OnDemandUploadState.Idle;

    /// <summary>Fires when state changes. Called on the thread that produced the change.
    /// ViewModel MUST marshal to UI thread via Dispatcher.</summary>
    public event Action<OnDemandUploadState>? StateChanged;

    public OnDemandUploadOrchestrator(
        Func<OnDemandLogUploader?> uploaderFactory,
        ILogUploaderLogger logger,
        IMetricsSink? metricsSink = null)
    {
        _uploaderFactory = uploaderFactory;
        _logger = logger;
        _metricsSink = metricsSink;
    }

    // ---- public API ----

    /// <summary>
    /// Non-blocking. Starts upload in background if not already in progress.
    /// State transitions: Idle/Succeeded/Failed/Cancelled → InProgress → Succeeded/Failed/Cancelled.
    /// </summary>
    public void StartUpload()
    {
        lock (_gate)
        {
            // Only InProgress blocks a start. A terminal state may start again without calling
            // ResetToIdle first.
            if (CurrentState.Status == OnDemandUploadStatus.InProgress)
            {
                return; // guard: ignore concurrent trigger
            }

            // Initiated is counted before the factory runs, so it includes attempts that end as
            // NotAvailable.
            EmitMetric("Initiated", 1);

            OnDemandLogUploader? uploader;
            try
            {
                uploader = _uploaderFactory();
            }
            catch (Exception ex)
            {
                _logger.Error($"[OnDemandOrchestrator] Factory threw: {ex.Message}");
                EmitMetric("NotAvailable", 1);
                SetState(new OnDemandUploadState
                {
                    Status = OnDemandUploadStatus.Failed,
                    ErrorMessage = NotSignedInErrorKey,
                });
                return;
            }

            if (uploader is null)
            {
                _logger.Error("[OnDemandOrchestrator] Cannot start -- uploader not available.");
                EmitMetric("NotAvailable", 1);
                SetState(new OnDemandUploadState
                {
                    Status = OnDemandUploadStatus.Failed,
                    ErrorMessage = NotSignedInErrorKey,
                });
                return;
            }

            // The previous token source is disposed here. Cancel after a finished run therefore
            // only affects a source that is still alive.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            // InProgress is set while still holding the lock, so a second StartUpload can't start
            // a parallel run.
            SetState(new OnDemandUploadState { Status = OnDemandUploadStatus.InProgress });

            _runningTask = Task.Run(async () =>
            {
                try
                {
                    var progress = new Progress<OnDemandUploadProgress>(p =>
                    {
                        // Progress can arrive after the upload has finished or been cancelled.
                        // This check keeps a late report from overwriting a terminal state.
                        lock (_gate)
                        {
                            if (CurrentState.Status == OnDemandUploadStatus.InProgress)
                            {
                                SetState(new OnDemandUploadState
                                {
                                    Status = OnDemandUploadStatus.InProgress,
                                    Progress = p,
                                });
                            }
                        }
                    });

                    // ConfigureAwait(false) means the terminal SetState runs on a pool thread, so
                    // subscribers have to marshal to the UI themselves.
                    var uploadResult = await uploader
                        .UploadAsync(progress, ct)
                        .ConfigureAwait(false);

                    lock (_gate)
                    {
                        if (uploadResult.Success)
                        {
                            SetState(new OnDemandUploadState
                            {
                                Status = OnDemandUploadStatus.Succeeded,
                                Result = uploadResult,
                            });
                        }
                        else
                        {
                            SetState(new OnDemandUploadState
                            {
                                Status = OnDemandUploadStatus.Failed,
                                Result = uploadResult,
                                ErrorMessage = uploadResult.ErrorMessage,
                            });
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    EmitMetric("Cancelled", 1);
                    lock (_gate)
                    {
                        SetState(new OnDemandUploadState
                        {
                            Status = OnDemandUploadStatus.Cancelled,
                        });
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"[OnDemandOrchestrator] Unexpected error: {ex.Message}");
                    lock (_gate)
                    {
                        SetState(new OnDemandUploadState
                        {
                            Status = OnDemandUploadStatus.Failed,
                            ErrorMessage = ex.Message,
                        });
                    }
                }
            });
        }
    }

    /// <summary>
    /// Non-blocking. Cancels the current upload if in progress.
    /// State transitions: InProgress → Cancelled.
    /// </summary>
    public void Cancel()
    {
        lock (_gate)
        {
            // Cancel is ignored when no upload has started. The state becomes Cancelled only once
            // the upload observes the token.
            _cts?.Cancel();
        }
    }

    /// <summary>
    /// Transitions back to <see cref="OnDemandUploadStatus.Idle"/> after the
    /// caller has observed a terminal state (Succeeded / Failed / Cancelled),
    /// so a fresh StartUpload() begins in the well-defined Idle state.
    /// Ignored while an upload is in progress.
    /// </summary>
    public void ResetToIdle()
    {
        lock (_gate)
        {
            // Don't stomp on an in-progress upload - defensive guard that keeps
            // the orchestrator self-consistent.
            if (CurrentState.Status == OnDemandUploadStatus.InProgress)
            {
                return;
            }
            SetState(OnDemandUploadState.Idle);
        }
    }

    /// <summary>
    /// Callers hold _gate, so StateChanged handlers run inside the lock and must not block on this
    /// orchestrator.
    /// </summary>
    private void SetState(OnDemandUploadState state)
    {
        CurrentState = state;
        StateChanged?.Invoke(state);
    }

    private void EmitMetric(string metricName, double value)
    {
        try
        {
            _metricsSink?.Record(
                operation: "OnDemandUpload",
                metricName: metricName,
                value: value);
        }
        catch { }
    }
}
