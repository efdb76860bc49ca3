namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Default no-op metrics implementation. Used by LogUploaderBuilder when the caller
/// does not supply an explicit ILogUploaderMetrics, so consumers without
/// telemetry needs pay no cost.
/// </summary>
public sealed class NullLogUploaderMetrics : ILogUploaderMetrics
{
    /// <summary>
    /// A single shared instance; the private constructor prevents others. It is stateless, so
    /// sharing across services has no effect.
    /// </summary>
    public static readonly NullLogUploaderMetrics Instance = new();

    private NullLogUploaderMetrics() { }

    public void ReportUploadCycleCompleted(UploadCycleResult result) { }
    public void ReportFileUploadCompleted(FileUploadResult result) { }
    public void ReportPresignedUrlCompleted(PresignedUrlResult result) { }
    public void ReportLifecycleError(LogUploaderLifecycleEvent lifecycleEvent) { }
    public void ReportHeartbeat(LogUploaderHeartbeat heartbeat) { }
}
