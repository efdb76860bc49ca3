namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Classifies log files by type based on file name.
/// </summary>
public interface ILogTypeClassifier
{
    /// <summary>
    /// The log type is chosen from the file name alone.
    /// </summary>
    string? Classify(string fileName);
}
