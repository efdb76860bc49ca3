using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web;
using Amazon.WorkSpaces.Client.Launcher;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// Hands off launch to the new app when the user has opted into the new UI.
    /// The classic <c>workspaces.exe</c> stays on disk and runs the classic UI; the routing
    /// decision is made on every invocation.
    /// </summary>
    internal static class LauncherHandoff
    {
        internal const string NewAppRelativePath = @"NewExperience\WorkSpacesPersonal.exe";
        internal const string NewAppPerUserRelativePath = @"Programs\Amazon Web Services\WorkSpaces Personal\WorkSpacesPersonal.exe";
        /// <summary>
        /// Appended to every spawned process so the child returns false from TryHandOff at once and
        /// cannot route again in a loop.
        /// </summary>
        internal const string LaunchedByLauncherArg = "--launched-by=launcher";
        internal const string ForceClassicArg = "--classic";
        internal const string SwitchBackSurveyArg = "--switch-back-survey";
        internal const string ClassicProcessName = "workspaces";
        internal const string NewAppProcessName = "WorkSpacesPersonal";
        internal const string WorkspacesUriScheme = "workspaces://";
        internal const string UriArgPrefix = "--uri";
        internal const string SsoAuthFlowParam = "AuthFlow";
        internal const string SsoAuthFlowValue = "oauth";
        internal const string SsoStateParam = "SsoState";

        /// <summary>
        /// 1,048,576 bytes is 1 MiB; once the log grows past that it is deleted and started again
        /// on the next write.
        /// </summary>
        private const long MaxRoutingLogSizeBytes = 1_048_576;

        internal const string RoutingLogFileName = "WorkSpacesRouter.log";

        /// <summary>
        /// Returns true only when another process was started to take over this launch, and false
        /// when the caller should carry on as classic. No exception escapes, so routing can never
        /// stop classic startup.
        /// </summary>
        public static bool TryHandOff(string[] args)
        {
            var routingStopwatch = Stopwatch.StartNew();
            try
            {
                // Any of these flags means the user or a parent process already chose, so no
                // metrics or preference read happen.
                if (HasArg(args, LaunchedByLauncherArg)
                    || HasArg(args, ForceClassicArg)
                    || HasArg(args, SwitchBackSurveyArg))
                {
                    return false;
                }

                RoutingMetrics.EmitStarted();

                var uri = ExtractUriArg(args);
                // The SSO check comes before the preference check because a callback must reach
                // whichever app is waiting for it, whatever the user prefers.
                if (IsSsoCallback(uri))
                {
                    RoutingLog("SSO callback detected: " + RedactUri(uri));
                    RoutingMetrics.EmitSsoCallbackReceived();
                    return RouteSsoCallback(args, routingStopwatch);
                }

                // Single preference read; without an opt-in, stay on classic.
                if (!ReadUseNewUiPreference())
                {
                    FinishRouting("classic", routingStopwatch);
                    return false;
                }

                // Preference set: the new UI binary ships bundled alongside classic during
                // the dual-binary period. If somehow it isn't there (clean-install edge
                // case, IT-deployed without new app), stay on classic rather than spawning
                // something that doesn't exist.
                var newAppPath = ResolveNewAppPath();
                if (newAppPath is null)
                {
                    RoutingLog("UseNewUI=true but WorkSpacesPersonal.exe was not found at the bundled or per-user path. Continuing as classic.");
                    RoutingMetrics.EmitLaunchFailed("new", fallbackUsed: true);
                    FinishRouting("classic", routingStopwatch);
                    return false;
                }
                RoutingLog($"UseNewUI=true; launching new experience directly: {newAppPath} args={RedactArgs(args)}");
                // Start failures throw and are caught below, so a broken launch still falls back
                // to classic.
                Launch(newAppPath, args);
                RoutingMetrics.EmitLaunchSuccess("new");
                FinishRouting("new", routingStopwatch);
                return true;
            }
            catch (Exception ex)
            {
                // Never block the classic app over a routing bug
                RoutingLog($"Routing attempt failed; continuing with classic startup. {ex}");
                // Metrics can throw too; the inner catch makes sure the fallback still returns
                // false.
                try
                {
                    RoutingMetrics.EmitFallbackTriggered(ex.GetType().Name);
                    FinishRouting("classic", routingStopwatch);
                }
                catch { }
                return false;
            }
        }

        /// <summary>
        /// SSO callback routing priority:
        /// 1. If the new app is running → route there (new app always has priority)
        /// 2. If the classic app is running → classic stays alive as SSO courier
        /// 3. No app running → preference check and launch
        /// </summary>
        private static bool RouteSsoCallback(string[] args, Stopwatch stopwatch)
        {
            // The current process is a workspaces instance itself, so it is excluded or the check
            // would always be true.
            var classicRunning = IsProcessRunning(ClassicProcessName, excludeCurrentProcess: true);
            var newAppRunning = IsProcessRunning(NewAppProcessName);
            RoutingLog($"SSO callback routing: classicRunning={classicRunning}, newAppRunning={newAppRunning}");

            // Returning true is what makes the caller exit. With both apps running this process
            // returns false and stays up as classic after forwarding.
            if (newAppRunning)
            {
                RoutingMetrics.EmitSsoCallbackRouted(classicRunning ? "both" : "new");
                try
                {
                    var newAppPath = ResolveNewAppPath();
                    if (newAppPath is null)
                    {
                        throw new FileNotFoundException("WorkSpacesPersonal.exe not found for SSO callback routing");
                    }
                    RoutingLog("New app is running. Routing SSO callback to new app.");
                    Launch(newAppPath, args);
                }
                catch (Exception ex)
                {
                    RoutingLog("Failed to route SSO callback to new app: " + ex.Message);
                    RoutingMetrics.EmitSsoCallbackRoutingError("new", ex.Message);
                }

                if (classicRunning)
                {
                    RoutingLog("Classic app is also running. Continuing as classic SSO courier.");
                    FinishRouting("sso_both", stopwatch);
                    return false;
                }

                FinishRouting("sso_new", stopwatch);
                return true;
            }

            if (classicRunning)
            {
                RoutingLog("Classic app is running. Continuing as classic SSO courier.");
                RoutingMetrics.EmitSsoCallbackRouted("classic");
                FinishRouting("sso_classic", stopwatch);
                return false;
            }

            // No apps running - check preference
            RoutingLog("No app currently running. Falling back to preference-based routing for SSO callback.");
            // With no app running there is nothing to forward to, so the callback is treated like
            // a normal launch.
            var useNewExperience = ReadUseNewUiPreference();
            RoutingMetrics.EmitSsoCallbackNoApp(useNewExperience);

            if (useNewExperience)
            {
                var newAppPath = ResolveNewAppPath();
                if (newAppPath is not null)
                {
                    Launch(newAppPath, args);
                    FinishRouting("sso_new", stopwatch);
                    return true;
                }
                RoutingLog("UseNewUI=true but WorkSpacesPersonal.exe was not found. Continuing as classic for SSO callback.");
                RoutingMetrics.EmitLaunchFailed("new", fallbackUsed: true);
            }

            FinishRouting("sso_classic", stopwatch);
            return false;
        }

        private static bool ReadUseNewUiPreference()
        {
            var reader = new WindowsLauncherPreferenceReader();
            // Only an explicit true selects the new app; a missing, corrupt or null preference
            // means classic.
            var useNewUi = reader.ReadUseNewUi(out var outcome);
            switch (outcome)
            {
                case LauncherPreferenceReadOutcome.Success:
                    RoutingMetrics.EmitPreferenceRead(useNewUi.GetValueOrDefault());
                    break;
                case LauncherPreferenceReadOutcome.FileMissing:
                case LauncherPreferenceReadOutcome.FieldMissing:
                    RoutingMetrics.EmitPreferenceMissing();
                    break;
                case LauncherPreferenceReadOutcome.Corrupt:
                    RoutingMetrics.EmitPreferenceCorrupt();
                    break;
            }
            RoutingLog($"User preference UseNewUI={useNewUi?.ToString() ?? "unset"} (outcome={outcome})");
            return useNewUi == true;
        }

        /// <summary>
        /// The folder next to the running exe is checked before the per-user install under
        /// LocalApplicationData. Null means neither file exists.
        /// </summary>
        private static string? ResolveNewAppPath()
        {
            var currentExeDir = GetCurrentExeDirectory();
            if (!string.IsNullOrEmpty(currentExeDir))
            {
                var siblingPath = Path.Combine(currentExeDir, NewAppRelativePath);
                if (File.Exists(siblingPath))
                {
                    return siblingPath;
                }
            }

            var perUserPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                NewAppPerUserRelativePath);
            return File.Exists(perUserPath) ? perUserPath : null;
        }

        /// <summary>
        /// Resolves the directory containing the currently-running executable. Prefers
        /// <see cref="Process.MainModule"/> over <see cref="AppContext.BaseDirectory"/> because
        /// single-file bundle loaders may report an <c>AppContext</c> rooted at an extracted
        /// temp dir; the actual bundled binaries still live next to the running <c>.exe</c>.
        /// </summary>
        internal static string? GetCurrentExeDirectory()
        {
            var currentExe = Process.GetCurrentProcess().MainModule?.FileName;
            return string.IsNullOrEmpty(currentExe)
                ? AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)
                : Path.GetDirectoryName(currentExe);
        }

        private static void Launch(string exePath, string[] args)
        {
            // ArgumentList.Add handles quoting and escaping correctly.
            var startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(exePath)
            };

            // A null args array just launches with the marker alone.
            foreach (var arg in args ?? [])
            {
                startInfo.ArgumentList.Add(arg);
            }
            // Marker so the receiving side skips routing. Added on every Launch() call.
            startInfo.ArgumentList.Add(LaunchedByLauncherArg);

            // Disposing only releases the handle; the child keeps running.
            using var process = Process.Start(startInfo);
            if (process is null)
                throw new InvalidOperationException($"Process.Start returned null for '{exePath}'");

            RoutingLog($"Process started: PID={process.Id}, Name={Path.GetFileName(exePath)}");
        }

        /// <summary>
        /// Any failure while listing processes counts as not running, which pushes SSO routing
        /// toward preference-based launch.
        /// </summary>
        private static bool IsProcessRunning(string processName, bool excludeCurrentProcess = false)
        {
            try
            {
                var currentPid = Environment.ProcessId;
                var hasMatch = false;
                foreach (var proc in Process.GetProcessesByName(processName))
                {
                    if (!excludeCurrentProcess || proc.Id != currentPid)
                    {
                        hasMatch = true;
                    }
                    // Every Process from GetProcessesByName is disposed, matched or not, so no
                    // handles leak.
                    proc.Dispose();
                }
                return hasMatch;
            }
            catch
            {
                return false;
            }
        }

        private static bool HasArg(string[] args, string expected)
        {
            if (args is null) return false;
            foreach (var a in args)
            {
                if (string.Equals(a, expected, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Pulls the SSO callback URI out of an arg list. Handles three shapes that can arrive on the
        /// command line, depending on how the browser redirected:
        /// - <c>--uri workspaces://callback/...</c> (separate tokens, our convention)
        /// - <c>--uri=workspaces://callback/...</c> (single token)
        /// - <c>workspaces://callback/...</c> (raw URI, some browser flows)
        /// </summary>
        internal static string? ExtractUriArg(string[] args)
        {
            if (args is null) return null;

            // The first matching arg wins. A trailing --uri with no value is skipped, and the loop
            // goes on to later args.
            for (var i = 0; i < args.Length; i++)
            {
                var a = args[i];

                if (a.Equals(UriArgPrefix, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    return args[i + 1];

                if (a.StartsWith(UriArgPrefix + "=", StringComparison.OrdinalIgnoreCase))
                    return a.Substring(UriArgPrefix.Length + 1).Trim('"');

                if (a.StartsWith(WorkspacesUriScheme, StringComparison.OrdinalIgnoreCase))
                    return a;
            }
            return null;
        }

        /// <summary>
        /// Decides whether a URI is the SSO OAuth callback by inspecting its query string. True only
        /// when a query string is present AND both <c>AuthFlow=oauth</c> and a
        /// non-empty <c>SsoState</c> are set. Other workspaces:// callbacks (SAML, registration,
        /// future flows) do not match and flow through the normal preference + classic spawn path.
        /// </summary>
        internal static bool IsSsoCallback(string? uri)
        {
            if (string.IsNullOrWhiteSpace(uri)) return false;
            var qIdx = uri.IndexOf('?');
            if (qIdx < 0) return false;
            try
            {
                // ParseQueryString accepts the leading '?'. The AuthFlow match ignores case, and
                // SsoState must not be blank.
                var nv = HttpUtility.ParseQueryString(uri.Substring(qIdx));
                return string.Equals(nv[SsoAuthFlowParam], SsoAuthFlowValue, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(nv[SsoStateParam]);
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns a string copy of <paramref name="args"/> with any <c>workspaces://</c> URI query
        /// string — both the separate-token form and the embedded <c>--uri=&lt;URI&gt;</c> form —
        /// replaced so the query portion shows <c>[REDACTED]</c>. Used exclusively for log output:
        /// the SSO callback carries an OAuth auth_code and CSRF state in its query string that
        /// should never reach disk via <see cref="RoutingLog"/>.
        /// </summary>
        internal static string RedactArgs(string[] args)
        {
            if (args is null || args.Length == 0) return "[]";

            var redacted = new string[args.Length];
            for (var i = 0; i < args.Length; i++)
            {
                var idx = args[i].IndexOf(WorkspacesUriScheme, StringComparison.OrdinalIgnoreCase);
                if (idx == 0)
                {
                    redacted[i] = RedactUri(args[i]);
                }
                else if (idx > 0)
                {
                    redacted[i] = args[i].Substring(0, idx) + RedactUri(args[i].Substring(idx));
                }
                else
                {
                    redacted[i] = args[i];
                }
            }
            return "[" + string.Join(", ", redacted) + "]";
        }

        /// <summary>
        /// Everything after the first '?' is replaced, so a URI with no query is returned as it is,
        /// and null or empty comes back unchanged.
        /// </summary>
        internal static string? RedactUri(string? uri)
        {
            if (string.IsNullOrEmpty(uri)) return uri;
            var qIdx = uri.IndexOf('?');
            return qIdx < 0 ? uri : uri.Substring(0, qIdx) + "?[REDACTED]";
        }

        /// <summary>
        /// Stops the timer and flushes metrics on every exit path that reports a target, so emitted
        /// metrics are sent before the process hands off or moves on.
        /// </summary>
        private static void FinishRouting(string target, Stopwatch stopwatch)
        {
            stopwatch.Stop();
            RoutingMetrics.EmitTotalDuration(stopwatch.ElapsedMilliseconds, target);
            RoutingMetrics.Flush();
        }

        /// <summary>
        /// Every failure is swallowed, so logging can never change the routing result.
        /// </summary>
        internal static void RoutingLog(string message)
        {
            try
            {
                // Dedicated WorkSpacesRouter.log rather than appending into the classic
                // app's log, so routing entries don't contend with the classic log writer.
                var logDir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Amazon Web Services", "Amazon WorkSpaces", "Logs");
                Directory.CreateDirectory(logDir);
                var logPath = Path.Combine(logDir, RoutingLogFileName);

                // The old-log sweep runs only when this log does not exist yet, which is normally
                // once.
                if (!File.Exists(logPath))
                {
                    SweepLauncherEraLogs(logDir);
                }

                var fileInfo = new FileInfo(logPath);
                if (fileInfo.Exists && fileInfo.Length > MaxRoutingLogSizeBytes)
                {
                    // Deleting instead of trimming keeps the check cheap, but the history before
                    // this entry is lost.
                    File.Delete(logPath);
                }

                // Source tag identifies the emitter of each entry.
                File.AppendAllText(logPath,
                    $"[{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff}] [workspaces.exe router] {message}{Environment.NewLine}");
            }
            catch
            {
            }
        }

        private const string LauncherEraLogPattern = "WorkSpacesLauncher*.log";

        private static void SweepLauncherEraLogs(string logDir)
        {
            foreach (var stale in Directory.GetFiles(logDir, LauncherEraLogPattern))
            {
                try { File.Delete(stale); }
                catch { }
            }
        }
    }
}
