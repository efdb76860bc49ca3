namespace Amazon.CalmeNix.Metrics
{
    using System;

    /// <summary>
    /// Represents a timed operation that records duration and outcome when disposed.
    /// </summary>
    public interface ITimedOperation : IDisposable
    {
        /// <summary>
        /// Sets the outcome reported when the operation emits its metrics.
        /// </summary>
        void SetOutcome(MetricOutcome outcome);

        /// <summary>
        /// Classifies the exception and sets the resulting outcome and dimensions.
        /// </summary>
        /// <param name="exception">The exception that caused the failure.</param>
        void SetException(Exception exception);

        /// <summary>
        /// Adds a dimension to all metrics emitted by this timed operation.
        /// Useful for attaching context discovered during the operation (e.g., StreamingResult).
        /// </summary>
        /// <param name="key">Dimension name.</param>
        /// <param name="value">Dimension value.</param>
        void AddDimension(string key, string value);

        /// <summary>
        /// Pauses the timer, e.g., during a user confirmation prompt.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes a paused timer.
        /// </summary>
        void Resume();

        /// <summary>
        /// Explicitly emits outcome metrics (OpTime on success, Error, Fault).
        /// No-op if already emitted. Only useful on operations created via TimeManual;
        /// Time() operations auto-emit on Dispose.
        /// </summary>
        void Emit();

        /// <summary>
        /// Gets the elapsed time in milliseconds since this operation started (minus pause time).
        /// </summary>
        double ElapsedMs { get; }
    }
}
