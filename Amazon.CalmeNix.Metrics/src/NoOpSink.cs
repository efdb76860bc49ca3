/*
 * Provides do-nothing versions of IMetricsSink and ITimedOperation; every method returns at once.
 * Time and TimeManual hand back the shared NullTimedOperation instance, which MetricsSink also
 * returns after disposal.
 */
namespace Amazon.CalmeNix.Metrics;

using System;
using System.Collections.Generic;

/// <summary>
/// No-op implementation of IMetricsSink — all operations are silently discarded.
/// Used as fallback when metrics configuration is unavailable.
/// </summary>
public sealed class NullMetricsSink : IMetricsSink
{
    public void Record(string operation, string metricName, double value,
        Dictionary<string, string>? dimensions = null) { }

    public ITimedOperation Time(string operation) => NullTimedOperation.Instance;

    public ITimedOperation TimeManual(string operation) => NullTimedOperation.Instance;

    public void Flush() { }
    public void Dispose() { }
}

public sealed class NullTimedOperation : ITimedOperation
{
    /// <summary>
    /// One shared instance serves every caller since it holds no state.
    /// </summary>
    public static readonly NullTimedOperation Instance = new();
    /// <summary>
    /// Always reports 0 elapsed milliseconds.
    /// </summary>
    public double ElapsedMs => 0;
    public void SetOutcome(MetricOutcome outcome) { }
    public void SetException(Exception exception) { }
    public void AddDimension(string key, string value) { }
    public void Pause() { }
    public void Resume() { }
    public void Emit() { }
    public void Dispose() { }
}
