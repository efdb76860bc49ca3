namespace Amazon.CalmeNix.Metrics
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Primary interface for recording telemetry metrics.
    /// Dispose to flush any pending data.
    /// </summary>
    public interface IMetricsSink : IDisposable
    {
        /// <summary>
        /// Record a single metric data point with arbitrary dimensions.
        /// </summary>
        /// <param name="operation">The operation this metric relates to (used as dimension).</param>
        /// <param name="metricName">Name of the metric (e.g., "Latency", "Count").</param>
        /// <param name="value">The metric value.</param>
        /// <param name="dimensions">Optional dimensions to attach to this data point.</param>
        void Record(string operation, string metricName, double value, Dictionary<string, string>? dimensions = null);

        /// <summary>
        /// Start a timed operation that automatically records duration on Dispose.
        /// The timed operation also records pass/fail counts.
        /// </summary>
        /// <param name="operation">The operation name to time.</param>
        /// <returns>A disposable timed operation handle.</returns>
        ITimedOperation Time(string operation);

        /// <summary>
        /// Returns a timed operation that does NOT auto-emit on Dispose.
        /// The caller MUST invoke Emit() explicitly. Use for operations that need to
        /// exclude cancel/early-exit paths from the stats.
        /// </summary>
        ITimedOperation TimeManual(string operation);

        /// <summary>
        /// Forces any pending metric data to be flushed immediately.
        /// </summary>
        void Flush();
    }
}
