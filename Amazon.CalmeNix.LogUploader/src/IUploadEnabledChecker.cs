namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Abstraction over the upload-enabled control channel for testability.
/// </summary>
public interface IUploadEnabledChecker
{
    /// <summary>
    /// This is checked on each call, so its answer can change at runtime.
    /// </summary>
    bool IsUploadEnabled();
}
