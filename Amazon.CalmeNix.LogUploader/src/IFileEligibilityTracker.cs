namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Abstraction over FileEligibilityTracker for testability.
/// </summary>
internal interface IFileEligibilityTracker
{
    /// <summary>
    /// The result is a read-only list for one directory.
    /// </summary>
    IReadOnlyList<string> FindEligibleFiles(string directoryPath);
}
