namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Abstraction for metrics emission. Implement to plug in your metrics system (e.g. MetricsManager).
/// All methods are fire-and-forget — callers should not await or depend on metric delivery.
/// Implementations MUST be thread-safe; methods can be called concurrently from multiple
/// upload threads without coordination.
/// </summary>
public interface ILogUploaderMetrics
{
    /// <summary>
    /// These calls run on upload threads and must return quickly without throwing, because callers
    /// do not wait on delivery.
    /// </summary>
    void ReportUploadCycleCompleted(UploadCycleResult result);
    void ReportFileUploadCompleted(FileUploadResult result);
    void ReportPresignedUrlCompleted(PresignedUrlResult result);
    void ReportLifecycleError(LogUploaderLifecycleEvent lifecycleEvent);
    void ReportHeartbeat(LogUploaderHeartbeat heartbeat);
}
