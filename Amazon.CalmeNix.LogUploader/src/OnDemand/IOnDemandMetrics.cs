namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// Abstraction for on-demand uploader metrics. Implement to plug in the host's metrics
/// system. All methods are fire-and-forget — callers
/// should not await or depend on metric delivery.
/// </summary>
public interface IOnDemandMetrics
{
    /// <summary>Overall upload operation completed (success or failure).</summary>
    void ReportUploadCompleted(OnDemandUploadMetricResult result);

    /// <summary>Pre-signed URL attempt completed (success or transient failure).</summary>
    void ReportPresignedUrlAttempt(OnDemandPresignedUrlAttempt result);

    /// <summary>S3 upload attempt completed (success or transient failure).</summary>
    void ReportUploadAttempt(OnDemandS3UploadAttempt result);

    /// <summary>File collection phase completed.</summary>
    void ReportCollectionCompleted(OnDemandCollectionResult result);
}
