namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// No-op implementation of IOnDemandMetrics for when no metrics system is configured.
/// </summary>
internal sealed class NullOnDemandMetrics : IOnDemandMetrics
{
    /// <summary>
    /// One shared stateless instance covers every uploader.
    /// </summary>
    public static readonly NullOnDemandMetrics Instance = new();

    /// <summary>
    /// Every method ignores its payload, so using this sink costs nothing per call.
    /// </summary>
    public void ReportUploadCompleted(OnDemandUploadMetricResult result) { }
    public void ReportPresignedUrlAttempt(OnDemandPresignedUrlAttempt result) { }
    public void ReportUploadAttempt(OnDemandS3UploadAttempt result) { }
    public void ReportCollectionCompleted(OnDemandCollectionResult result) { }
}
