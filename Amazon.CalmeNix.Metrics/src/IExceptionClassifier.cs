namespace Amazon.CalmeNix.Metrics
{
    using System;

    /// <summary>
    /// Classifies exceptions into metric outcomes with appropriate dimensions.
    /// Implementations examine the exception type and extract additional context
    /// (e.g., ErrorCode, Reason) to attach as dimensions on the failure metric.
    /// </summary>
    public interface IExceptionClassifier
    {
        /// <summary>
        /// Classifies an exception, returning the outcome type and any additional dimensions
        /// extracted from the exception (e.g., error codes, reasons).
        /// </summary>
        /// <param name="exception">The exception to classify.</param>
        /// <returns>The classification result.</returns>
        ExceptionClassification Classify(Exception exception);
    }
}
