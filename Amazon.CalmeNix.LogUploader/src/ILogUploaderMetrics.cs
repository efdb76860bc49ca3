using System;

// Data contracts for LogUploaderService telemetry.
// One data carrier per ReportX method.
// Optional context uses nullable values; no sentinel defaults.

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Receives structured telemetry from the running LogUploader.
/// Consumers supply an implementation that maps these data carriers into their own
/// native telemetry writer.
/// Abstraction for metrics emission. Implement to plug in your metrics system (e.g. MetricsManager).
/// All methods are fire-and-forget — callers should not await or depend on metric delivery.
/// Implementations MUST be thread-safe; methods can be called concurrently from multiple
/// upload threads without coordination.
/// These calls run on upload threads and must return quickly without throwing, because callers
/// do not wait on delivery.
/// </summary>
public interface ILogUploaderMetrics
{
    /// <summary>
    /// Reports the outcome of one upload cycle. Emitted once after each cycle, on every exit
    /// path, including zero-file cycles.
    /// </summary>
    void ReportUploadCycleCompleted(UploadCycleResult result);

    /// <summary>
    /// Reports the outcome of a single file upload. Emitted once per file that reached the
    /// upload step.
    /// </summary>
    void ReportFileUploadCompleted(FileUploadResult result);

    /// <summary>
    /// Reports the outcome of a presigned-URL retrieval round. Emitted once per round;
    /// a round can include one or more DiagnosticsEndpoints attempts.
    /// </summary>
    void ReportPresignedUrlCompleted(PresignedUrlResult result);

    /// <summary>
    /// Reports a service lifecycle error not covered by a more specific event carrier.
    /// </summary>
    void ReportLifecycleError(LogUploaderLifecycleEvent lifecycleEvent);

    /// <summary>
    /// Reports periodic service health state.
    /// Emitted at cycle boundaries with the current consecutive-failure count,
    /// circuit-breaker state, and current interval.
    /// </summary>
    void ReportHeartbeat(LogUploaderHeartbeat heartbeat);
}

/// <summary>Outcome of a single upload cycle.</summary>
public sealed class UploadCycleResult
{
    /// <summary>
    /// The error counters are separate buckets, so FilesAttempted need not equal FilesSucceeded
    /// plus the errors.
    /// </summary>
    public int FilesAttempted { get; init; }
    public int FilesSucceeded { get; init; }
    public int ClientErrors { get; init; }
    public int ServerErrors { get; init; }
    public int FilesSkippedUnclassified { get; init; }
    public int FilesSkippedNoUrl { get; init; }
    public TimeSpan CycleDuration { get; init; }
    /// <summary>The endpoint URL that produced the response; null when every round failed.</summary>
    public string? EndpointUsed { get; init; }
}

/// <summary>Outcome of a single file upload.</summary>
public sealed class FileUploadResult
{
    public required string FileName { get; init; }
    public string? LogType { get; init; }
    public bool IsSuccess { get; init; }
    /// <summary>
    /// Null when no HTTP response was received, for example on a connection failure or timeout.
    /// </summary>
    public int? HttpStatusCode { get; init; }
    public TimeSpan Duration { get; init; }
    /// <summary>Classification bucket when the upload failed; null on success.</summary>
    public string? ErrorReason { get; init; }
    public string? ErrorMessage { get; init; }
}

/// <summary>Outcome of a presigned-URL retrieval round against a single DiagnosticsEndpoint.</summary>
public sealed class PresignedUrlResult
{
    public required string FileName { get; init; }
    public bool IsSuccess { get; init; }
    /// <summary>
    /// Null when no HTTP response was received from the endpoint.
    /// </summary>
    public int? HttpStatusCode { get; init; }
    public TimeSpan Duration { get; init; }
    public string? EndpointUsed { get; init; }
    public string? ErrorReason { get; init; }
    public string? ErrorMessage { get; init; }
}

/// <summary>Describes a service lifecycle error not represented by a more specific event carrier.</summary>
public sealed class LogUploaderLifecycleEvent
{
    /// <summary>
    /// Operation is a non-nullable enum, so an unset value defaults to the enum's zero member.
    /// </summary>
    public LogUploaderLifecycleOperation Operation { get; init; }
    public required string ErrorReason { get; init; }
    public string? ErrorMessage { get; init; }
}

/// <summary>Periodic service health snapshot emitted once per upload cycle.</summary>
public sealed class LogUploaderHeartbeat
{
    public bool IsHealthy { get; init; }
    public int EligibleFileCount { get; init; }
    /// <summary>
    /// Current interval in milliseconds, which may have grown with backoff between UploadIntervalMs
    /// and MaxUploadIntervalMs.
    /// </summary>
    public int CurrentIntervalMs { get; init; }
    public int ConsecutiveFailures { get; init; }
    public bool CircuitBreakerOpen { get; init; }
}
