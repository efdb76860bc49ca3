namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// On-demand log uploader. Orchestrates the full flow:
/// collect → group → compress → upload via pre-signed URL.
///
/// Identity (DeviceId, OrganizationName) and paths are supplied by the consumer at runtime,
/// not baked into this implementation, so the code is usable across client applications.
/// </summary>
public interface IOnDemandLogUploader
{
    /// <summary>
    /// Executes a full on-demand upload cycle.
    /// </summary>
    /// <param name="progress">Reports progress at each phase of the operation. Optional — pass null to skip updates.</param>
    /// <param name="cancellationToken">Cancels the operation at the next checkpoint.</param>
    Task<OnDemandUploadResult> UploadAsync(
        IProgress<OnDemandUploadProgress>? progress,
        CancellationToken cancellationToken);
}
