/*
 * Decides at construction whether the app is a per-user or per-machine install and, only for
 * per-user installs, starts the auto-update helper executable hidden with its update argument. The
 * constructor resolves the versioned app directory once and derives the install mode from whether
 * the Services subdirectory holds the service executable; both values then stay fixed for the
 * object's life. LaunchIfPerUserInstall reads them, hands the actual start to StartHelperProcess,
 * and reports the outcome as a 0 or 1 metric written to the log.
 */
using Amazon.CalmeNix;
using System;
using System.Diagnostics;
using System.IO;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public class AutoUpdateHelperLauncher : IAutoUpdateHelperLauncher
    {
        private const string HelperDirectoryName = "Helpers";
        private const string HelperProcessName = "WorkSpacesHelper";
        private const string HelperExtension = ".exe";
        private const string HelperArgument = "--autoupdate";
        private const string ServiceDirectoryName = "Services";
        private const string ServiceProcessName = "WorkSpacesService";
        /// <summary>
        /// EmitMetric only writes this name and its value into a log line; nothing is sent to a
        /// metrics sink.
        /// </summary>
        private const string MetricName = "AutoUpdateHelperLaunch";

        private readonly ILogger _logger;
        private readonly string _appDirectory;
        /// <summary>
        /// Set once at construction, so a service executable installed or removed afterwards is not
        /// noticed.
        /// </summary>
        private readonly bool _isAdminInstall;

        public AutoUpdateHelperLauncher(ILogger logger)
            : this(logger, AppContext.BaseDirectory)
        {
        }

        /// <summary>
        /// Testable overload that accepts a custom base directory for path resolution.
        /// </summary>
        internal AutoUpdateHelperLauncher(ILogger logger, string baseDirectory)
        {
            // Must be assigned before DetectAdminInstall runs, because that method's catch block
            // logs through this field.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // The versioned app directory is either the base directory itself or its parent
            // (when launched from the Helpers/ or Services/ subdirectory).
            _appDirectory = ResolveAppDirectory(baseDirectory);
            _isAdminInstall = DetectAdminInstall(_appDirectory);
            _logger.Info("[AutoUpdateHelper] Install mode detected: {InstallMode}, AppDirectory: {AppDirectory}",
                _isAdminInstall ? "PerMachine" : "PerUser", _appDirectory);
        }

        public void LaunchIfPerUserInstall()
        {
            try
            {
                // The per-machine path returns without emitting any metric, so only per-user
                // attempts produce a 0 or 1 value.
                if (_isAdminInstall)
                {
                    _logger.Info("[AutoUpdateHelper] Skipping launch: per-machine install (WorkSpacesService handles updates)");
                    return;
                }

                string helperPath = Path.Combine(_appDirectory, HelperDirectoryName,
                    $"{HelperProcessName}{HelperExtension}");

                if (!File.Exists(helperPath))
                {
                    _logger.Info("[AutoUpdateHelper] Helper not found at {HelperPath} — skipping", helperPath);
                    EmitMetric(0);
                    return;
                }

                bool launched = StartHelperProcess(helperPath);
                EmitMetric(launched ? 1 : 0);
            }
            catch (Exception ex)
            {
                // Exceptions from path checks or from starting the helper are logged here and
                // counted as 0 instead of reaching the caller.
                _logger.Error("[AutoUpdateHelper] Unexpected error during launch: {ErrorMessage}\n{StackTrace}", ex.Message, ex.StackTrace ?? string.Empty);
                EmitMetric(0);
            }
        }

        /// <summary>
        /// Starts the helper process. Virtual for testability.
        /// </summary>
        internal virtual bool StartHelperProcess(string helperExePath)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = helperExePath,
                Arguments = HelperArgument,
                UseShellExecute = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                WorkingDirectory = Path.Combine(_appDirectory, HelperDirectoryName)
            };

            _logger.Info("[AutoUpdateHelper] Launching helper: {HelperPath}", helperExePath);

            Process? process = Process.Start(startInfo);
            if (process == null)
            {
                _logger.Info("[AutoUpdateHelper] Process not created (may already be running)");
                return false;
            }

            _logger.Info("[AutoUpdateHelper] Helper started successfully (PID: {ProcessId})", process.Id.ToString());
            return true;
        }

        private void EmitMetric(int value)
        {
            _logger.Info("[AutoUpdateHelper] [{MetricName}={Value}]", MetricName, value.ToString());
        }

        /// <summary>
        /// Resolves the versioned app directory (the level containing Helpers/ and Services/).
        ///
        /// We check if WorkSpacesHelper.exe exists in Helpers/ under the base directory.
        /// If not, we go one level up.
        /// </summary>
        private static string ResolveAppDirectory(string baseDirectory)
        {
            // The trailing separator is removed because Path.GetDirectoryName on
            // "C:\App\1.0\Helpers\" would return that same directory instead of its parent.
            string normalized = baseDirectory.TrimEnd(Path.DirectorySeparatorChar);

            // Check if Helpers/WorkSpacesHelper.exe exists directly under base
            string helperInHelpers = Path.Combine(HelperDirectoryName, $"{HelperProcessName}{HelperExtension}");
            if (File.Exists(Path.Combine(normalized, helperInHelpers)))
            {
                return normalized;
            }

            // Check one level up
            string? parent = Path.GetDirectoryName(normalized);
            if (parent != null && File.Exists(Path.Combine(parent, helperInHelpers)))
            {
                return parent;
            }

            // Fallback: return base as-is (best effort)
            return normalized;
        }

        private bool DetectAdminInstall(string appDirectory)
        {
            try
            {
                string servicePath = Path.Combine(appDirectory, ServiceDirectoryName, $"{ServiceProcessName}.exe");
                // The service executable's presence alone marks a per-machine install; any
                // exception while probing falls back to per-user.
                return File.Exists(servicePath);
            }
            catch (Exception ex)
            {
                _logger.Warning("[AutoUpdateHelper] Could not determine install mode (assuming per-user): {ErrorMessage}", ex.Message);
                return false;
            }
        }
    }
}
