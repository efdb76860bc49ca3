namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// Outcome of a single on-demand upload operation.
/// </summary>
public sealed record OnDemandUploadResult
{
    public bool Success { get; init; }

    /// <summary>
    /// Human-readable diagnostic reference code (e.g. "corp-20260415T143022123Z").
    /// Available even on failure so it can be communicated to the user.
    /// </summary>
    public string ReferenceCode { get; init; } = "";

    /// <summary>Number of source files that were included in the zip.</summary>
    public int FilesIncluded { get; init; }

    /// <summary>Size of the final zip in bytes (0 if no zip was created).</summary>
    public long ZipSizeBytes { get; init; }

    /// <summary>Populated on failure; null on success.</summary>
    public string? ErrorMessage { get; init; }
}
