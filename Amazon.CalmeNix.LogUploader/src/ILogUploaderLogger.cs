namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Minimal logging interface for LogUploader. Consumers can adapt it to their own logger.
/// </summary>
public interface ILogUploaderLogger
{
    /// <summary>
    /// There are three levels, and the uploader logs skipped files only at Debug.
    /// </summary>
    void Info(string message);
    void Error(string message);
    void Debug(string message);
}
