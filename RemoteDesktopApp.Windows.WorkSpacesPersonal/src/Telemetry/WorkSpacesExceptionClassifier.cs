/*
 * Turns any exception into a Fault outcome that carries its type name and message as dimensions,
 * so every exception counts as a fault whatever its type.
 */
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Platform-specific exception classifier for WorkSpaces Personal.
/// Maps exceptions to MetricOutcome.Fault with type and message dimensions.
/// </summary>
public sealed class WorkSpacesExceptionClassifier : IExceptionClassifier
{
    public ExceptionClassification Classify(System.Exception exception)
    {
        var dimensions = new System.Collections.Generic.Dictionary<string, string>
        {
            ["ExceptionType"] = exception.GetType().Name,
            ["ExceptionMessage"] = exception.Message,
        };

        // Only one level of nesting is recorded. For example, an exception wrapping another yields
        // four dimensions, and anything deeper is dropped.
        if (exception.InnerException != null)
        {
            dimensions["InnerExceptionType"] = exception.InnerException.GetType().Name;
            dimensions["InnerExceptionMessage"] = exception.InnerException.Message;
        }

        return new ExceptionClassification
        {
            Outcome = MetricOutcome.Fault,
            Dimensions = dimensions,
        };
    }
}
