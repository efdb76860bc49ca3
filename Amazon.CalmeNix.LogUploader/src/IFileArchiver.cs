namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Encapsulates file archiving operations.
/// </summary>
internal interface IFileArchiver
{
    /// <summary>
    /// Files are archived per path, and a marker path is tracked alongside each one.
    /// </summary>
    void ArchiveFile(string filePath);
    bool IsFileArchived(string filePath);
    string GetMarkerPath(string filePath);
    int CleanupOrphanedMarkers(TimeSpan maxMarkerAge);
}
