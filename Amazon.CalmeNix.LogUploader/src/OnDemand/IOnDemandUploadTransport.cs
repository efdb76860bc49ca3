namespace Amazon.CalmeNix.LogUploader.OnDemand;

using System.IO;

/// <summary>
/// Abstraction over the on-demand upload HTTP calls, enabling unit testing without a real
/// HTTP client or network.
/// </summary>
public interface IOnDemandUploadTransport
{
    /// <summary>
    /// Requests a pre-signed S3 URL for a single file upload.
    /// Returns success+presignedUrl or an error with IsTransient set so the caller can decide
    /// whether to retry.
    /// </summary>
    Task<TransportResult> GetPresignedUrlAsync(
        string logName,
        string deviceId,
        string orgName,
        string logType,
        CancellationToken cancellationToken);

    /// <summary>
    /// Uploads file content to a pre-signed S3 URL. The URL encodes the destination, so no
    /// auth or identity context is needed here — just the URL and the stream.
    /// </summary>
    Task<TransportResult> UploadContentAsync(
        string presignedUrl,
        Stream content,
        CancellationToken cancellationToken);
}
