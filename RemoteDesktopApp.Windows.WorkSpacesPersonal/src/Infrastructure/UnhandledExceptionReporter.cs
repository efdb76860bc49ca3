using Amazon.CalmeNix.Metrics;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Reports an exception that reached one of the process-wide handlers: it is logged, counted
/// (the throttled <c>UnhandledException</c>/<c>Crash</c> metrics when it ends the process,
/// <c>UnhandledExceptionNoCrash</c> when it does not) and, when it ends the process, uploaded as a
/// crash report. Nothing here throws: it runs while the process is failing.
/// </summary>
internal static class UnhandledExceptionReporter
{
    internal const string Operation = "Application";

    public static void Report(
        IMetricsSink metricsSink,
        ILogger logger,
        ICrashReportUploader? crashUploader,
        Exception exception,
        bool isTerminating)
    {
        try
        {
            logger.Error("[App] Unhandled exception (terminating={IsTerminating}): {Exception}", isTerminating, exception.ToString());
        }
        catch (Exception)
        {
            // Logging must not stop the metric and the upload.
        }

        try
        {
            var dimensions = new Dictionary<string, string> { ["ExceptionType"] = exception.GetType().Name };
            if (isTerminating)
            {
                metricsSink.Record(Operation, "UnhandledException", 1, dimensions);
                metricsSink.Record(Operation, "Crash", 1, dimensions);
                // The process ends right after this, so pending metrics are sent now.
                metricsSink.Flush();
            }
            else
            {
                metricsSink.Record(Operation, "UnhandledExceptionNoCrash", 1, dimensions);
            }
        }
        catch (Exception ex)
        {
            logger.Warning("[App] Unhandled exception metric failed: {ErrorMessage}", ex.Message);
        }

        if (isTerminating && crashUploader is not null)
        {
            // The uploader logs its own failures and never throws.
            crashUploader.Upload(exception, exception.GetType().FullName ?? exception.GetType().Name);
        }
    }
}
