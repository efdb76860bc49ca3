using System.IO;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Deletes old log files under <c>logs</c> (with its <c>dcv</c> and legacy <c>WSP</c> folders).
/// The loggers limit how many files they keep, not how old they get, and the legacy folder is
/// no longer written at all.
/// </summary>
internal static class LogDirectoryCleanup
{
    /// <summary>The log uploader's retention period: older files are never uploaded.</summary>
    internal static readonly TimeSpan MaxAge = TimeSpan.FromDays(10);

    private static readonly string[] LogExtensions = [".log", ".txt"];

    public static void RunInBackground(string appDataFolder, ILogger logger)
    {
        _ = Task.Run(() => Run(appDataFolder, DateTime.UtcNow - MaxAge, logger));
    }

    /// <summary>Deletes the log files last written before <paramref name="cutoffUtc"/>; returns how many went.</summary>
    internal static int Run(string appDataFolder, DateTime cutoffUtc, ILogger logger)
    {
        var deleted = 0;
        try
        {
            var logs = new DirectoryInfo(Path.Combine(appDataFolder, "logs"));
            if (!logs.Exists)
            {
                return 0;
            }

            foreach (var file in logs.EnumerateFiles("*", SearchOption.AllDirectories))
            {
                if (!LogExtensions.Contains(file.Extension, StringComparer.OrdinalIgnoreCase) || file.LastWriteTimeUtc >= cutoffUtc)
                {
                    continue;
                }
                try
                {
                    file.Delete();
                    deleted++;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // A file still open in another process is left for the next start.
                }
            }
            if (deleted > 0)
            {
                logger.Info("[LogDirectoryCleanup] Deleted {Count} log files older than {Cutoff}", deleted, cutoffUtc);
            }
        }
        catch (Exception ex)
        {
            logger.Warning("[LogDirectoryCleanup] Cleanup failed: {ErrorMessage}", ex.Message);
        }
        return deleted;
    }
}
