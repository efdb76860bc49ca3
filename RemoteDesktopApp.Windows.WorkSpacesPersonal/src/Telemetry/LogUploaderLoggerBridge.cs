using Amazon.CalmeNix.LogUploader;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry
{
    /// <summary>
    /// Adapts the launcher's <see cref="Amazon.CalmeNix.ILogger"/> to the SDK's
    /// <see cref="ILogUploaderLogger"/>. The launcher logger has the same flat
    /// Info/Error/Debug shape; no transformation. Sits in the launcher layer rather than SDK base.
    ///
    /// Exceptions are swallowed inside the bridge. The SDK assumes the logger surface never throws;
    /// a faulty file-sink rollover or a transient FileNotFoundException would otherwise propagate
    /// up into the uploader loop.
    /// </summary>
    internal sealed class LogUploaderLoggerBridge : ILogUploaderLogger
    {
        private readonly Amazon.CalmeNix.ILogger _launcher;

        public LogUploaderLoggerBridge(Amazon.CalmeNix.ILogger launcher)
        {
            // A null logger is rejected here, so the bridge methods never call through a null
            // reference.
            ThrowIf.Argument.IsNull(launcher, nameof(launcher));
            _launcher = launcher;
        }

        public void Info(string message)
        {
            // The bare catch swallows every exception type from the launcher logger, including
            // ones that are not file-related.
            try { _launcher.Info(message); }
            // Logging must never break the uploader's catch-and-continue path.
            // This "Info" line is best-effort.
            catch { }
        }

        public void Error(string message)
        {
            try { _launcher.Error(message); }
            // Same rationale as Info above: error-log failure is not a feature
            // failure and must not propagate into the upload loop.
            catch { }
        }

        public void Debug(string message)
        {
            try { _launcher.Debug(message); }
            // Same rationale as Info above: debug-log failure is not a feature
            // failure and must not propagate into the upload loop.
            catch { }
        }
    }
}
