namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// Outcome of one <see cref="IOnDemandUploadTransport"/> call: success with the pre-signed URL
/// (URL requests only), or a failure whose IsTransient tells the caller whether to retry.
/// </summary>
public sealed class TransportResult
{
    public bool Success { get; init; }
    public bool IsTransient { get; init; }
    /// <summary>0 when no HTTP response was received.</summary>
    public int HttpStatusCode { get; init; }
    public string? ErrorMessage { get; init; }
    public string? PresignedUrl { get; init; }
}
