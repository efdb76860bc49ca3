using System.IO;
using System.Diagnostics;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Deletes the WebView2 user-data folders that earlier runs left behind. Each process makes its
/// own <c>%TEMP%\Amazon WorkSpaces\webview2\&lt;control&gt;\instance-&lt;pid&gt;</c> folder (see
/// <c>LoginMessagePanelView</c>); a folder whose process is no longer this program is stale.
/// </summary>
internal static class WebView2UserDataCleanup
{
    private const string InstancePrefix = "instance-";

    internal static string Root => Path.Combine(Path.GetTempPath(), "Amazon WorkSpaces", "webview2");

    public static void RunInBackground(ILogger logger)
    {
        _ = Task.Run(() => Run(Root, logger));
    }

    /// <summary>Deletes the stale instance folders under <paramref name="root"/>; returns how many went.</summary>
    internal static int Run(string root, ILogger logger)
    {
        var deleted = 0;
        try
        {
            if (!Directory.Exists(root))
            {
                return 0;
            }

            foreach (var dir in Directory.EnumerateDirectories(root, InstancePrefix + "*", SearchOption.AllDirectories))
            {
                if (!int.TryParse(Path.GetFileName(dir)[InstancePrefix.Length..], out var pid) || IsThisProgram(pid))
                {
                    continue;
                }
                try
                {
                    Directory.Delete(dir, recursive: true);
                    deleted++;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // A browser process may still hold files; the folder goes on a later start.
                }
            }
            if (deleted > 0)
            {
                logger.Info("[WebView2UserDataCleanup] Deleted {Count} stale WebView2 user-data folders", deleted);
            }
        }
        catch (Exception ex)
        {
            logger.Warning("[WebView2UserDataCleanup] Cleanup failed: {ErrorMessage}", ex.Message);
        }
        return deleted;
    }

    /// <summary>True when the process id belongs to a running instance of this program (this one included).</summary>
    private static bool IsThisProgram(int pid)
    {
        if (pid == Environment.ProcessId)
        {
            return true;
        }
        try
        {
            using var process = Process.GetProcessById(pid);
            using var current = Process.GetCurrentProcess();
            return process.ProcessName.Equals(current.ProcessName, StringComparison.OrdinalIgnoreCase);
        }
        catch (ArgumentException)
        {
            // No process with that id is running.
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}
