using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Records successfully uploaded log files by writing an empty marker file into the upload store
/// directory, so the same client doesn't upload the file again on future cycles.
/// </summary>
internal sealed class FileArchiver : IFileArchiver
{
    private readonly string _uploadStoreDirectory;
    private readonly string _storedFileTag;
    private readonly IReadOnlyList<string> _logDirectoryRoots;
    private readonly ILogUploaderLogger _logger;

    public FileArchiver(FileSystemConfig config, ILogUploaderLogger logger)
    {
        _uploadStoreDirectory = config.UploadStoreDirectory;
        _storedFileTag = config.StoredFileTag;
        // Roots are made absolute once here so they compare against the absolute paths
        // GetMarkerPath builds; a relative root resolves against the working directory at
        // construction time.
        _logDirectoryRoots = config.LogDirectories
                                   .Select(d => Path.GetFullPath(d.Path))
                                   .ToList();
        _logger = logger;
    }

    public void ArchiveFile(string filePath)
    {
        var markerPath = GetMarkerPath(filePath);
        try
        {
            var markerDir = Path.GetDirectoryName(markerPath);
            if (markerDir != null)
                Directory.CreateDirectory(markerDir);

            // The marker is always zero bytes; only its existence and its last-write time matter.
            // An existing marker is overwritten, which refreshes its age for cleanup.
            File.WriteAllBytes(markerPath, Array.Empty<byte>());
        }
        catch (Exception ex)
        {
            _logger.Error($"Failed to create marker file '{markerPath}' for source '{filePath}': {ex.Message}");
            // Rethrown so the caller does not treat the upload as recorded; without a marker the
            // file would be picked up again next cycle.
            throw;
        }
    }

    public bool IsFileArchived(string filePath)
        => File.Exists(GetMarkerPath(filePath));

    /// <summary>
    /// Computes the marker file path by preserving the file's offset from its configured log root.
    /// ProgramData\Amazon\DCV\logs\audit\a\x.log  →  {UploadStore}\audit\a\x.log.stored
    /// ProgramData\Amazon\DCV\logs\b\y.log         →  {UploadStore}\b\y.log.stored
    /// ProgramData\Amazon\DCV\logs\c.log           →  {UploadStore}\c.log.stored
    /// </summary>
    public string GetMarkerPath(string filePath)
    {
        var fullFilePath = Path.GetFullPath(filePath);
        var fileName = Path.GetFileName(fullFilePath);
        var fileDir  = Path.GetDirectoryName(fullFilePath) ?? string.Empty;

        // Pick the deepest root that is an ancestor of the file's directory so nested roots
        // produce the shortest possible offset (avoids leading "..").
        var matchedRoot = _logDirectoryRoots
                              .Where(root => IsUnderDirectory(fileDir, root))
                              .OrderByDescending(root => root.Length)
                              .FirstOrDefault();

        // A file under no configured root gets its marker directly in the store root, so
        // same-named files from different unmatched folders share one marker.
        var relativeSubDir = matchedRoot != null
            ? GetRelativeSubDir(fileDir, matchedRoot)
            : string.Empty;

        // With the default tag, "x.log" becomes "x.log.stored".
        var markerFileName = fileName + _storedFileTag;
        return string.IsNullOrEmpty(relativeSubDir)
            ? Path.Combine(_uploadStoreDirectory, markerFileName)
            : Path.Combine(_uploadStoreDirectory, relativeSubDir, markerFileName);
    }

    /// <summary>
    /// Removes marker files older than <paramref name="maxMarkerAge"/> whose source log
    /// file no longer exists, preventing unbounded growth of the upload store directory.
    /// </summary>
    public int CleanupOrphanedMarkers(TimeSpan maxMarkerAge)
    {
        if (!Directory.Exists(_uploadStoreDirectory))
            return 0;

        int deleted = 0;
        // With a 30-day age, a marker last written 31 days ago is below the cutoff and can be
        // evicted, while one written 29 days ago is kept.
        var cutoff  = DateTime.UtcNow - maxMarkerAge;

        foreach (var marker in Directory.EnumerateFiles(
                     _uploadStoreDirectory, "*" + _storedFileTag, SearchOption.AllDirectories))
        {
            try
            {
                // Only evict markers older than maxMarkerAge.
                // Recency is based on LastWriteTimeUtc, not CreationTimeUtc.
                if (File.GetLastWriteTimeUtc(marker) > cutoff) continue;

                // The source path comes from the marker's offset inside the store, so this only
                // holds while the roots and the store keep the same layout as when the marker was
                // written.
                var sourcePath = ResolveSourcePath(marker);
                if (sourcePath == null) continue; // can't determine a plausible source path; leave it

                if (File.Exists(sourcePath)) continue; // source still exists - keep marker

                File.Delete(marker);
                deleted++;
            }
            catch (Exception ex)
            {
                // Best-effort: don't let one bad marker abort the rest of cleanup.
                _logger.Debug($"Cleanup: failed to process marker '{marker}': {ex.Message}");
            }
        }

        return deleted;
    }

    /// <summary>Returns true if <paramref name="dir"/> is equal to or nested inside <paramref name="root"/>.</summary>
    private static bool IsUnderDirectory(string dir, string root)
    {
        // Appending a separator keeps a root such as "logs" from matching a sibling such as
        // "logs2".
        var rootWithSep = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                        + Path.DirectorySeparatorChar;
        var dirWithSep  = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                        + Path.DirectorySeparatorChar;

        // The comparison ignores case, matching Windows path semantics; the second clause covers
        // the directory being the root itself.
        return dirWithSep.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase)
            || string.Equals(dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                             root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                             StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the relative subdirectory of <paramref name="dir"/> below <paramref name="root"/>,
    /// or an empty string when <paramref name="dir"/> equals <paramref name="root"/>.
    /// Example: dir="ProgramData\logs\audit", root="ProgramData\logs" → "audit"
    /// </summary>
    private static string GetRelativeSubDir(string dir, string root)
    {
        var normRoot = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var normDir  = dir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        if (string.Equals(normDir, normRoot, StringComparison.OrdinalIgnoreCase))
            return string.Empty;

        // This assumes dir starts with root (IsUnderDirectory checked it); the prefix is cut by
        // length, not by content.
        return normDir
            .Substring(normRoot.Length)
            .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>
    /// Maps a marker path back to a plausible source path by checking the cleanup roots derived
    /// from LogDirectoryConfig.Path. Returns null when the mapping cannot be determined.
    /// </summary>
    private string? ResolveSourcePath(string markerPath)
    {
        var markerFileName = Path.GetFileName(markerPath);
        // Case-insensitive, unlike the "*" + tag enumeration pattern, whose matching depends on
        // the platform.
        if (!markerFileName.EndsWith(_storedFileTag, StringComparison.OrdinalIgnoreCase))
            return null;

        var sourceFileName = markerFileName.Substring(0, markerFileName.Length - _storedFileTag.Length);
        var markerDir = Path.GetDirectoryName(markerPath) ?? string.Empty;

        var normUploadStore = _uploadStoreDirectory
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        var normMarkerDir = markerDir
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

        // A marker directory not longer than the store path is treated as the store root itself.
        var relativeSubDir = string.Equals(normMarkerDir, normUploadStore, StringComparison.OrdinalIgnoreCase)
            ? string.Empty
            : normMarkerDir.Length > normUploadStore.Length
                ? normMarkerDir.Substring(normUploadStore.Length)
                               .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                : string.Empty;

        string? fallbackSourcePath = null;
        foreach (var logDirectoryRoot in _logDirectoryRoots)
        {
            var sourcePath = Path.Combine(
                string.IsNullOrEmpty(relativeSubDir) ? logDirectoryRoot : Path.Combine(logDirectoryRoot, relativeSubDir),
                sourceFileName);

            // When the file exists under no root, the first root's candidate is returned, so
            // cleanup sees a missing source and deletes the marker.
            fallbackSourcePath ??= sourcePath;
            if (File.Exists(sourcePath))
                return sourcePath;
        }

        return fallbackSourcePath;
    }
}
