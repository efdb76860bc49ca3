namespace Amazon.CalmeNix.Metrics
{
    using System.Collections.Generic;

    /// <summary>
    /// Result of classifying an exception to determine the appropriate metric outcome and
    /// additional dimensions to attach to the metric.
    /// </summary>
    public sealed record ExceptionClassification
    {
        /// <summary>The metric outcome.</summary>
        public MetricOutcome Outcome { get; init; } = MetricOutcome.Fault;

        /// <summary>Additional dimensions extracted from the exception (ErrorCode, Reason, etc.).</summary>
        public Dictionary<string, string> Dimensions { get; init; } = new();
    }
}
