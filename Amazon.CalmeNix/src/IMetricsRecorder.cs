/*
 * Contract for a recorder that emits events, timers, gauges and counters with string dimensions,
 * carries optional connection details, and flushes; it also takes part in disposal through
 * IDisposable.
 */
using System;
using System.Collections.Generic;
using Amazon.CalmeNix.Generated;

namespace Amazon.CalmeNix
{
    public interface IMetricsRecorder : IDisposable
    {
        /// <summary>
        /// The outcome is nullable, so events and timers can be emitted without one.
        /// </summary>
        void EmitEvent(string name, MetricOutcome? outcome, Dictionary<string, string> dimensions);
        void EmitTimer(string name, double durationMs, MetricOutcome? outcome, Dictionary<string, string> dimensions);
        void EmitGauge(string name, double value, MetricUnit unit, Dictionary<string, string> dimensions);
        void EmitCounter(string name, long value, Dictionary<string, string> dimensions);
        void SetConnection(ConnectionInfo connection);
        void ClearConnection();
        TimerHandle StartTimer(string name);
        void Flush();
        string RecorderId();
    }
}
