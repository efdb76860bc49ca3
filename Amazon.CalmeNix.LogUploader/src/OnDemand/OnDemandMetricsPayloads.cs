namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// Result of a complete on-demand upload operation.
/// </summary>
public sealed class OnDemandUploadMetricResult
{
    public bool Success { get; init; }
    public string ReferenceCode { get; init; } = "";
    public int FilesIncluded { get; init; }
    public long ZipSizeBytes { get; init; }
    public TimeSpan Duration { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// Both attempt counts are 0 when no upload was tried, and the upload count is 0 when the URL
    /// step failed.
    /// </summary>
    public int PresignedUrlAttempts { get; init; }
    public int UploadAttempts { get; init; }
}

/// <summary>
/// Result of a single pre-signed URL request attempt.
/// </summary>
public sealed class OnDemandPresignedUrlAttempt
{
    public bool Success { get; init; }
    public bool IsTransient { get; init; }
    /// <summary>
    /// This is an int status code, and the transport sets its meaning for failures that had no HTTP
    /// response.
    /// </summary>
    public int HttpStatusCode { get; init; }
    public TimeSpan Duration { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>
    /// Attempts are numbered from 1 and go up to the retry limit of 3.
    /// </summary>
    public int AttemptNumber { get; init; }
}

/// <summary>
/// Result of a single S3 upload attempt.
/// </summary>
public sealed class OnDemandS3UploadAttempt
{
    public bool Success { get; init; }
    public bool IsTransient { get; init; }
    public int HttpStatusCode { get; init; }
    public TimeSpan Duration { get; init; }
    public long ContentSizeBytes { get; init; }
    public string? ErrorMessage { get; init; }
    public int AttemptNumber { get; init; }
}

/// <summary>
/// Result of the file collection phase.
/// </summary>
public sealed class OnDemandCollectionResult
{
    /// <summary>
    /// This counts files found during collection, before any of them are dropped at zip time.
    /// </summary>
    public int EligibleFiles { get; init; }
    public int DirectoriesScanned { get; init; }
    /// <summary>
    /// This counts directories that do not exist as well as those that could not be enumerated.
    /// </summary>
    public int DirectoriesSkipped { get; init; }
    public TimeSpan Duration { get; init; }
}
