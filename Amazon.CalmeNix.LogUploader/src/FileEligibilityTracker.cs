/*
 * Lists the files in one log directory that are ready to upload. FindEligibleFiles scans only the
 * directory's top level and drops any file that fails, in this order, the extension filter, the
 * archiver's marker check, the retention-age check, the size limit or an exclusive-open probe. The
 * string and marker checks come before the file is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Guards eligibility for upload - each file satisfies extension, age, size, and open-handle checks.
/// </summary>
internal sealed class FileEligibilityTracker : IFileEligibilityTracker
{
    private readonly FileSystemConfig  _config;
    private readonly IFileArchiver     _archiver;
    private readonly ILogUploaderLogger _logger;

    public FileEligibilityTracker(FileSystemConfig config, IFileArchiver archiver, ILogUploaderLogger logger)
    {
        _config  = config;
        _archiver = archiver;
        _logger  = logger;
    }

    public IReadOnlyList<string> FindEligibleFiles(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
        {
            // A missing directory is logged at Info and yields an empty list instead of an
            // exception.
            _logger.Info($"Log directory does not exist, skipping: {directoryPath}");
            return Array.Empty<string>();
        }

        var eligible = new List<string>();

        // Files last written before the retention period are skipped.
        var minAge  = TimeSpan.FromDays(_config.RetentionPeriodDays);
        // With the default RetentionPeriodDays of 10, a file last written eleven days ago falls
        // before minDate and is skipped, while one written yesterday stays.
        var minDate = DateTime.UtcNow - minAge;

        IEnumerable<string> files;
        try
        {
            files = Directory.EnumerateFiles(directoryPath);
        }
        catch (DirectoryNotFoundException)
        {
            _logger.Info($"Log directory disappeared during scan, skipping: {directoryPath}");
            return Array.Empty<string>();
        }

        foreach (var file in files)
        {
            var ext = Path.GetExtension(file);
            // Extensions keep their leading dot. The default set ignores case, so "app.LOG"
            // passes.
            if (!_config.EligibleExtensions.Contains(ext)) continue;
            if (_archiver.IsFileArchived(file))            continue;

            FileInfo fileInfo;
            try { fileInfo = new FileInfo(file); }
            catch (Exception ex)
            {
                _logger.Debug($"Could not stat file '{file}': {ex.Message}");
                continue;
            }

            // Use LastWriteTimeUtc rather than CreationTimeUtc to reflect the file's
            // actual content recency.
            if (fileInfo.LastWriteTimeUtc < minDate) continue;

            // The limit is inclusive: with the default 1,048,576 bytes, a file of exactly that
            // size passes and one byte more is skipped.
            if (fileInfo.Length > _config.MaxFileSizeBytes)
            {
                _logger.Info($"Skipping oversized file '{file}' ({fileInfo.Length} bytes > {_config.MaxFileSizeBytes} bytes limit)");
                continue;
            }

            if (IsFileLocked(file))
            {
                _logger.Debug($"Skipping locked file: {file}");
                continue;
            }

            eligible.Add(file);
        }

        return eligible;
    }

    /// <summary>
    /// FileShare.None fails while any other handle to the file is open, including a writer still
    /// appending. Access-denied also counts as locked, so such files are skipped and do not abort
    /// the scan.
    /// </summary>
    private bool IsFileLocked(string filePath)
    {
        try
        {
            using var _ = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            return false;
        }
        catch (IOException) { return true; }
        catch (UnauthorizedAccessException) { return true; }
    }
}
