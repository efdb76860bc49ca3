/*
 * Runs upload cycles on a one-shot timer that is re-armed after every cycle, with a due time
 * worked out from that cycle's outcome. Start and Stop create and tear down the timer and its
 * cancellation token under _lock, and the token is passed to each callback as state. The callback
 * takes the single-instance guard and runs RunCycleAsync to completion on its own thread. It then
 * passes the cycle's failed flag to RecordCycleOutcome, which alone updates the interval, the
 * failure count and the circuit deadline. Dispose stops the timer and waits for any running cycle
 * before it disposes the publisher and the guard.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Uploads the eligible files of the configured log directories on a timer. Each cycle runs under
/// the single-instance guard; failed cycles double the interval from UploadIntervalMs up to
/// MaxUploadIntervalMs, and CircuitBreakerThreshold failures in a row pause uploads for
/// CircuitBreakerCooldownMs. A successful cycle resets both.
/// </summary>
internal sealed class LogUploaderService : ILogUploaderService
{
    private readonly LogUploaderConfig _config;
    private readonly ISingleInstanceGuard _guard;
    private readonly IDiagnosticPublisher _publisher;
    private readonly IFileArchiver _archiver;
    private readonly IFileEligibilityTracker _eligibilityTracker;
    private readonly ILogUploaderLogger _logger;
    private readonly ILogUploaderMetrics _metrics;
    /// <summary>
    /// Guards _timer, _cts, _isRunning and _disposed. The timer callback takes it only briefly, to
    /// re-arm the timer, so no upload work ever runs under it.
    /// </summary>
    private readonly object _lock = new();

    /// <summary>
    /// Created with a period of Timeout.Infinite, so it fires once per arming, and OnTimer re-arms
    /// it with Change after each cycle.
    /// </summary>
    private Timer? _timer;
    /// <summary>
    /// Its token is the timer's state, so the callbacks of each Start see their own token. Stop
    /// cancels it.
    /// </summary>
    private CancellationTokenSource? _cts;
    private bool _isRunning;
    private bool _disposed;

    // Backoff and circuit state; written only by the timer callback, one cycle at a time, and kept
    // across Stop and Start.
    private int _currentIntervalMs;
    private int _consecutiveFailures;
    /// <summary>
    /// DateTime.MinValue means the circuit is closed, because GetCircuitRemainingMs returns null
    /// for any deadline already in the past.
    /// </summary>
    private DateTime _circuitOpenUntilUtc = DateTime.MinValue;

    public LogUploaderService(
        LogUploaderConfig config,
        ISingleInstanceGuard singleInstanceGuard,
        IDiagnosticPublisher publisher,
        IFileArchiver archiver,
        IFileEligibilityTracker eligibilityTracker,
        ILogUploaderLogger logger,
        ILogUploaderMetrics metrics)
    {
        _config = config;
        _guard = singleInstanceGuard;
        _publisher = publisher;
        _archiver = archiver;
        _eligibilityTracker = eligibilityTracker;
        _logger = logger;
        _metrics = metrics;
        // The base that failures double from, and the delay of the first cycle when the circuit is
        // closed.
        _currentIntervalMs = config.Timing.UploadIntervalMs;
    }

    public bool IsRunning
    {
        get { lock (_lock) return _isRunning; }
    }

    public LogUploaderStartResult Start()
    {
        lock (_lock)
        {
            // Start after Dispose throws, while Stop after Dispose just returns because _isRunning
            // is already false.
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_isRunning)
                return LogUploaderStartResult.AlreadyRunning;

            try
            {
                // The check sits inside the try, so a checker that throws is reported as a Start
                // lifecycle error and rethrown with _isRunning still false.
                if (!_config.UploadEnabledChecker.IsUploadEnabled())
                {
                    _logger.Info("Log upload is disabled; the uploader was not started.");
                    return LogUploaderStartResult.Disabled;
                }

                _cts = new CancellationTokenSource();
                // Backoff state survives Stop, so a circuit that is still open delays the first
                // cycle by its remaining cooldown instead of the interval. Example: with a 60000
                // ms cooldown, stopping and restarting 20 s after it opened gives a first due time
                // of about 40000 ms.
                _timer = new Timer(OnTimer, _cts.Token, GetCircuitRemainingMs() ?? _currentIntervalMs, Timeout.Infinite);
                _isRunning = true;
                _logger.Info($"Log uploader started; next cycle in {_currentIntervalMs} ms.");
                return LogUploaderStartResult.Started;
            }
            catch (Exception ex)
            {
                ReportLifecycleError(LogUploaderLifecycleOperation.Start, ex);
                throw;
            }
        }
    }

    public void Stop()
    {
        Timer timer;
        CancellationTokenSource cts;
        lock (_lock)
        {
            if (!_isRunning)
                return;
            _isRunning = false;
            // The timer and token source are taken out of the fields under the lock, so a callback
            // that reaches its re-arm step finds _isRunning false and _timer null.
            timer = _timer!;
            cts = _cts!;
            _timer = null;
            _cts = null;
            // The token is cancelled before the lock is released, so an in-flight cycle stops
            // between files and its callback will not re-arm the timer.
            cts.Cancel();
        }

        try
        {
            // Waits for a running cycle; the cancelled token ends its uploads early.
            using var callbacksDone = new ManualResetEvent(false);
            // Waiting happens outside the lock because the callback takes _lock to re-arm.
            // Dispose(WaitHandle) returns true when it will signal the handle once running
            // callbacks finish, and the wait blocks until then.
            if (timer.Dispose(callbacksDone))
                callbacksDone.WaitOne();
            // The source is disposed only after all callbacks have returned, so no cycle is still
            // reading its token.
            cts.Dispose();
            _logger.Info("Log uploader stopped.");
        }
        catch (Exception ex)
        {
            // Unlike Start, a Stop failure is logged and reported but not rethrown.
            ReportLifecycleError(LogUploaderLifecycleOperation.Stop, ex);
        }
    }

    public void Dispose()
    {
        // Repeated Dispose calls return here. Stop runs first so that no cycle is still using the
        // publisher or the guard when they are disposed.
        if (_disposed)
            return;
        Stop();
        lock (_lock)
            _disposed = true;
        _publisher.Dispose();
        _guard.Dispose();
    }

    private void OnTimer(object? state)
    {
        // This is the token from the Start that armed this timer. A callback from an earlier Start
        // therefore still sees its own cancelled token after a new Start.
        var cancellationToken = (CancellationToken)state!;
        int nextDueMs;
        try
        {
            nextDueMs = RunGuardedCycle(cancellationToken);
        }
        catch (Exception ex)
        {
            // Exceptions other than a cancellation during the cycle land here. RecordCycleOutcome
            // has not run when RunCycleAsync threw, so such a cycle does not count as a failure
            // and the current interval is used unchanged.
            _logger.Error($"Log upload cycle failed: {ex.Message}");
            nextDueMs = _currentIntervalMs;
        }

        lock (_lock)
        {
            // The token check stops a late callback from an earlier Start from re-arming the timer
            // that belongs to a newer Start.
            if (_isRunning && !cancellationToken.IsCancellationRequested)
                _timer?.Change(nextDueMs, Timeout.Infinite);
        }
    }

    /// <summary>Runs one cycle if the circuit is closed and the guard is free; returns the next due time.</summary>
    private int RunGuardedCycle(CancellationToken cancellationToken)
    {
        // While the circuit is open, no work is done and no heartbeat is sent; the timer is just
        // re-armed for the remaining cooldown.
        if (GetCircuitRemainingMs() is int remainingMs)
            return remainingMs;

        // The guard is taken and released on this thread, as the mutex requires, so the cycle
        // runs to completion here.
        if (!_guard.TryAcquire())
        {
            // A busy guard does not count as a failure and leaves the interval as it is.
            _logger.Info("Another log uploader holds the single-instance guard; skipping this cycle.");
            return _currentIntervalMs;
        }

        try
        {
            // GetResult rethrows the task's own exception rather than an AggregateException, so
            // the OperationCanceledException filter below can match it.
            var (failed, eligibleFileCount) = RunCycleAsync(cancellationToken).GetAwaiter().GetResult();
            var nextDueMs = RecordCycleOutcome(failed);
            // The heartbeat shows the state after RecordCycleOutcome. CircuitBreakerOpen is true
            // only on the cycle that trips it, because later cycles return early while the circuit
            // is open.
            _metrics.ReportHeartbeat(new LogUploaderHeartbeat
            {
                IsHealthy = _consecutiveFailures == 0,
                EligibleFileCount = eligibleFileCount,
                CurrentIntervalMs = _currentIntervalMs,
                ConsecutiveFailures = _consecutiveFailures,
                CircuitBreakerOpen = GetCircuitRemainingMs() is not null,
            });
            return nextDueMs;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // A cycle cut short by Stop is neither a failure nor a success, so the counters and
            // interval stay as they were.
            return _currentIntervalMs;
        }
        finally
        {
            // Released in the finally so that a throwing cycle still frees the guard on the thread
            // that took it.
            _guard.Release();
        }
    }

    /// <summary>Applies backoff and the circuit breaker after a cycle; returns the next due time.</summary>
    private int RecordCycleOutcome(bool failed)
    {
        var timing = _config.Timing;
        if (!failed)
        {
            // One successful cycle clears the failures, the doubled interval and any circuit
            // deadline together.
            _consecutiveFailures = 0;
            _currentIntervalMs = timing.UploadIntervalMs;
            _circuitOpenUntilUtc = DateTime.MinValue;
            return _currentIntervalMs;
        }

        _consecutiveFailures++;
        // The product is computed as a long so that doubling a large interval cannot overflow int
        // before the clamp. Example: with UploadIntervalMs 30000 and MaxUploadIntervalMs 300000,
        // successive failures give 60000, 120000, 240000, then 300000.
        _currentIntervalMs = (int)Math.Min((long)_currentIntervalMs * 2, timing.MaxUploadIntervalMs);
        // Example: with a threshold of 3, the first two failures return the doubled interval and
        // the third opens the circuit. The count is not reset here, so after the cooldown one more
        // failure opens the circuit again at once.
        if (_consecutiveFailures < timing.CircuitBreakerThreshold)
            return _currentIntervalMs;

        _circuitOpenUntilUtc = DateTime.UtcNow.AddMilliseconds(timing.CircuitBreakerCooldownMs);
        // This happens only when the circuit trips, not on every failed cycle.
        _publisher.ResetEndpoint();
        _logger.Error($"Log upload circuit breaker opened after {_consecutiveFailures} failed cycles; pausing for {timing.CircuitBreakerCooldownMs} ms.");
        // The cooldown becomes the next due time, so the next callback arrives about when the
        // deadline passes. If it comes slightly early, GetCircuitRemainingMs returns the small
        // remainder.
        return timing.CircuitBreakerCooldownMs;
    }

    private int? GetCircuitRemainingMs()
    {
        var remaining = _circuitOpenUntilUtc - DateTime.UtcNow;
        // Rounding up turns a remainder such as 0.3 ms into 1 ms rather than 0, so a nearly
        // expired circuit still counts as open. The MinValue deadline always gives a negative span
        // and so null.
        return remaining > TimeSpan.Zero ? (int)Math.Ceiling(remaining.TotalMilliseconds) : null;
    }

    /// <summary>One upload pass over every log directory. A cycle fails when any attempted file fails.</summary>
    private async Task<(bool Failed, int EligibleFileCount)> RunCycleAsync(CancellationToken cancellationToken)
    {
        var stopwatch = Stopwatch.StartNew();
        int eligibleFiles = 0, attempted = 0, succeeded = 0, clientErrors = 0, serverErrors = 0;
        int skippedUnclassified = 0, skippedNoUrl = 0;
        string? endpointUsed = null;

        // Only the counters are guarded here. An exception from the archiver, the tracker or the
        // classifier ends the cycle and reaches OnTimer's catch.
        try
        {
            // Runs at the start of every cycle, with the retention period given in days.
            var removed = _archiver.CleanupOrphanedMarkers(TimeSpan.FromDays(_config.FileSystem.RetentionPeriodDays));
            if (removed > 0)
                _logger.Debug($"Removed {removed} orphaned upload marker(s).");

            foreach (var directory in _config.FileSystem.LogDirectories)
            {
                var files = _eligibilityTracker.FindEligibleFiles(directory.Path);
                // Counts every file found, including files later skipped as unclassified.
                eligibleFiles += files.Count;

                foreach (var filePath in files)
                {
                    // Checked between files only, so Stop waits at most for the upload in
                    // progress, which gets the same token.
                    cancellationToken.ThrowIfCancellationRequested();
                    var fileName = Path.GetFileName(filePath);
                    // A directory's override takes precedence over name-based classification. A
                    // file skipped for having no type is not counted as attempted, so it cannot
                    // fail the cycle.
                    var logType = directory.LogTypeOverride ?? _config.LogTypeClassifier.Classify(fileName);
                    if (logType is null)
                    {
                        _logger.Debug($"Skipping unclassified file: {filePath}");
                        skippedUnclassified++;
                        continue;
                    }

                    attempted++;
                    var fileStopwatch = Stopwatch.StartNew();
                    HttpStatusCode status;
                    try
                    {
                        // A file is archived only on a 2xx status. CurrentEndpoint is kept as the
                        // last non-null value seen in this cycle.
                        status = await _publisher.PublishFileAsync(filePath, cancellationToken, logType).ConfigureAwait(false);
                        endpointUsed = _publisher.CurrentEndpoint ?? endpointUsed;
                        if ((int)status is >= 200 and < 300)
                            _archiver.ArchiveFile(filePath);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
                    {
                        // The filter lets an OperationCanceledException through only when this
                        // cycle's token was cancelled. Any other exception, including one thrown
                        // while archiving after a successful publish, is this file's failure: the
                        // file is attempted but not succeeded, so the cycle fails, and the loop
                        // goes on to the next file.
                        _logger.Error($"Failed to upload '{filePath}': {ex.Message}");
                        _metrics.ReportFileUploadCompleted(new FileUploadResult
                        {
                            FileName = fileName,
                            LogType = logType,
                            Duration = fileStopwatch.Elapsed,
                            ErrorReason = ex.GetType().Name,
                            ErrorMessage = ex.Message,
                        });
                        continue;
                    }

                    var code = (int)status;
                    var isSuccess = code is >= 200 and < 300;
                    string? errorReason = null;
                    // The publisher's NoPresignedUrl status is checked before the 4xx and 5xx
                    // ranges. Such a file counts as skipped in the metrics but is still attempted
                    // and not succeeded, so it fails the cycle.
                    if (isSuccess)
                        succeeded++;
                    else if (status == S3DiagnosticPublisher.NoPresignedUrl)
                    {
                        skippedNoUrl++;
                        errorReason = "NoPresignedUrl";
                    }
                    else if (code is >= 400 and < 500)
                    {
                        clientErrors++;
                        errorReason = "ClientError";
                    }
                    else if (code >= 500)
                    {
                        serverErrors++;
                        errorReason = "ServerError";
                    }
                    else
                        errorReason = "UnexpectedStatus";

                    _metrics.ReportFileUploadCompleted(new FileUploadResult
                    {
                        FileName = fileName,
                        LogType = logType,
                        IsSuccess = isSuccess,
                        HttpStatusCode = status == S3DiagnosticPublisher.NoPresignedUrl ? null : code,
                        Duration = fileStopwatch.Elapsed,
                        ErrorReason = errorReason,
                        ErrorMessage = isSuccess ? null : $"HTTP {code}",
                    });
                }
            }

            if (attempted > 0)
                _logger.Info($"Log upload cycle: {succeeded}/{attempted} file(s) uploaded.");
            // The cycle fails when any attempted file did not succeed, and a cycle with nothing
            // attempted never fails. Example: 5 attempted and 4 succeeded means failed, so the
            // interval doubles.
            return (succeeded < attempted, eligibleFiles);
        }
        finally
        {
            // Sent from the finally, so a cancelled or throwing cycle still reports its partial
            // counts.
            _metrics.ReportUploadCycleCompleted(new UploadCycleResult
            {
                FilesAttempted = attempted,
                FilesSucceeded = succeeded,
                ClientErrors = clientErrors,
                ServerErrors = serverErrors,
                FilesSkippedUnclassified = skippedUnclassified,
                FilesSkippedNoUrl = skippedNoUrl,
                CycleDuration = stopwatch.Elapsed,
                EndpointUsed = endpointUsed,
            });
        }
    }

    private void ReportLifecycleError(LogUploaderLifecycleOperation operation, Exception ex)
    {
        _logger.Error($"Log uploader {operation} failed: {ex.Message}");
        // Sends the same exception type name and message that were logged as a lifecycle event.
        _metrics.ReportLifecycleError(new LogUploaderLifecycleEvent
        {
            Operation = operation,
            ErrorReason = ex.GetType().Name,
            ErrorMessage = ex.Message,
        });
    }
}
