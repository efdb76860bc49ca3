using System;
using Amazon.CalmeNix;

namespace WorkSpacesClient.Common.Infrastructure.Diagnostics
{
    /// <summary>
    /// The classic client's static log. Each line goes to the logger the host created under
    /// <see cref="LoggerId"/>, and nowhere while there is none or the logging library can't be
    /// reached: callers log from their catch blocks, so a log call must not throw.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// The classic client's process name, under which its host creates its logger.
        /// </summary>
        public const string LoggerId = "workspaces";

        private static ILogger Logger
        {
            get
            {
                try { return LogManager.Get(LoggerId) ?? LogManager.GetNullLogger(); }
                catch { return LogManager.GetNullLogger(); }
            }
        }

        public static void Debug(string format, params object?[] args) => Logger.Debug(format, args);

        public static void Info(string message) => Logger.Info(message);

        public static void Warning(string format, params object?[] args) => Logger.Warning(format, args);

        public static void Error(string message, Exception exception) => Logger.Error("{0} {1}", message, exception);
    }
}
