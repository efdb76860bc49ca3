/*
 * Turns on-demand upload callbacks into metric records under the "OnDemandUpload" operation, one
 * record per reported fact. Attempt reports carry the attempt number, and collection reports the
 * eligible file count, as a text dimension. Null reports are dropped silently, but exceptions
 * thrown by the sink are not caught here and reach the caller.
 */
using Amazon.CalmeNix.LogUploader.OnDemand;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Adapts the framework-neutral <see cref="IOnDemandMetrics"/> surface into
/// <see cref="IMetricsSink.Record"/> calls with operation="OnDemandUpload".
/// </summary>
internal sealed class OnDemandMetricsBridge : IOnDemandMetrics
{
    private const string Op = "OnDemandUpload";
    private readonly IMetricsSink _sink;

    public OnDemandMetricsBridge(IMetricsSink sink)
    {
        // A null sink is rejected here, so the Report methods never need to check it.
        _sink = sink ?? throw new ArgumentNullException(nameof(sink));
    }

    public void ReportUploadCompleted(OnDemandUploadMetricResult result)
    {
        if (result is null) return;

        // A completed upload yields four records: outcome count, duration in milliseconds, file
        // count and zip size in bytes. For example, a failed 2.5-second run records Failed=1 and
        // Duration=2500.
        _sink.Record(Op, result.Success ? "Success" : "Failed", 1.0);
        _sink.Record(Op, "Duration", result.Duration.TotalMilliseconds);
        _sink.Record(Op, "FilesCollected", result.FilesIncluded);
        _sink.Record(Op, "BundleSizeBytes", result.ZipSizeBytes);
    }

    public void ReportPresignedUrlAttempt(OnDemandPresignedUrlAttempt result)
    {
        if (result is null) return;
        _sink.Record(Op, result.Success ? "PresignedUrlSuccess" : "PresignedUrlFailed", 1.0,
            dimensions: new Dictionary<string, string>
            {
                ["attempt"] = result.AttemptNumber.ToString(),
            });
    }

    public void ReportUploadAttempt(OnDemandS3UploadAttempt result)
    {
        if (result is null) return;
        _sink.Record(Op, result.Success ? "S3UploadSuccess" : "S3UploadFailed", 1.0,
            dimensions: new Dictionary<string, string>
            {
                ["attempt"] = result.AttemptNumber.ToString(),
            });
    }

    public void ReportCollectionCompleted(OnDemandCollectionResult result)
    {
        if (result is null) return;
        _sink.Record(Op, "CollectionCompleted", 1.0,
            dimensions: new Dictionary<string, string>
            {
                ["filesFound"] = result.EligibleFiles.ToString(),
            });
    }
}
