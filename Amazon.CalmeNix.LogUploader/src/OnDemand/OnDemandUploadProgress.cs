namespace Amazon.CalmeNix.LogUploader.OnDemand;

public enum OnDemandUploadPhase
{
    Collecting,
    Compressing,
    Uploading
}

/// <summary>
/// Each phase sets only some fields, and the others stay at 0.
/// </summary>
public sealed record OnDemandUploadProgress
{
    public OnDemandUploadPhase Phase { get; init; }

    /// <summary>Total number of eligible files found (set after Collecting).</summary>
    public int TotalFiles { get; init; }

    /// <summary>Number of files added to the zip so far.</summary>
    public int ProcessedFiles { get; init; }

    /// <summary>Bytes written to the zip so far.</summary>
    public long CurrentZipSizeBytes { get; init; }

    /// <summary>Total bytes to upload (set during Uploading phase).</summary>
    public long TotalUploadBytes { get; init; }
}
