/*
 * Times one operation with a Stopwatch, subtracting paused intervals, and collects an outcome and
 * extra dimensions. Emit runs only once. It records OpTime only on Success, plus Error and Fault
 * flags of 1 or 0, each through the sink's Record with the collected dimensions. Dispose calls
 * Emit only when the operation was created with autoEmit.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;

    internal sealed class TimedOperation : ITimedOperation
    {
        private readonly IMetricsSink _sink;
        private readonly string _operation;
        private readonly IExceptionClassifier? _classifier;
        private readonly bool _autoEmit;
        private readonly Stopwatch _stopwatch;
        private readonly Dictionary<string, string> _dimensions = new();
        private TimeSpan _pausedDuration;
        private Stopwatch? _pauseStopwatch;
        private MetricOutcome? _outcome;
        /// <summary>
        /// 0 until Emit runs, then 1; an int so Interlocked.Exchange can claim it.
        /// </summary>
        private int _emitted;

        internal TimedOperation(IMetricsSink sink, string operation,
            IExceptionClassifier? classifier, bool autoEmit)
        {
            _sink = sink;
            _operation = operation;
            _classifier = classifier;
            _autoEmit = autoEmit;
            _stopwatch = Stopwatch.StartNew();
        }

        public double ElapsedMs
        {
            get
            {
                var paused = _pausedDuration;
                if (_pauseStopwatch is not null)
                    paused += _pauseStopwatch.Elapsed;
                // An open pause counts too; for example, 1,200 ms elapsed with a finished 200 ms
                // pause gives 1,000 ms.
                return _stopwatch.Elapsed.TotalMilliseconds - paused.TotalMilliseconds;
            }
        }

        public void SetOutcome(MetricOutcome outcome) => _outcome = outcome;

        public void SetException(Exception exception)
        {
            if (_classifier is not null)
            {
                var classification = _classifier.Classify(exception);
                _outcome = classification.Outcome;
                foreach (var kvp in classification.Dimensions)
                    _dimensions[kvp.Key] = kvp.Value;
            }
            else
            {
                // Without a classifier, every exception counts as a Fault and carries its short
                // type name and message.
                _outcome = MetricOutcome.Fault;
                _dimensions["ExceptionType"] = exception.GetType().Name;
                _dimensions["ExceptionMessage"] = exception.Message;
            }
        }

        public void AddDimension(string key, string value) => _dimensions[key] = value;

        public void Pause() => _pauseStopwatch = Stopwatch.StartNew();

        public void Resume()
        {
            if (_pauseStopwatch is not null)
            {
                _pausedDuration += _pauseStopwatch.Elapsed;
                _pauseStopwatch = null;
            }
        }

        public void Emit()
        {
            if (Interlocked.Exchange(ref _emitted, 1) == 1)
                return;

            _stopwatch.Stop();
            if (_pauseStopwatch is not null)
            {
                // Folding an open pause in before reading ElapsedMs freezes the value, since both
                // stopwatches are now stopped or cleared.
                _pausedDuration += _pauseStopwatch.Elapsed;
                _pauseStopwatch = null;
            }

            // An operation never given an outcome reports Fault, so a Time() scope left without
            // SetOutcome shows Fault=1.
            var outcome = _outcome ?? MetricOutcome.Fault;

            // Emission pattern:
            //   • OpTime full duration — emitted ONLY on success (outcome == Success)
            //   • Error counter 1/0   — always emitted
            //   • Fault counter 1/0   — always emitted
            //
            // Failed ops do NOT get OpTime — otherwise per-op averages get polluted by edge-case
            // timeouts/exception fast-paths and dashboards can't distinguish healthy vs sick latency.
            if (outcome == MetricOutcome.Success)
                _sink.Record(_operation, "OpTime", ElapsedMs, _dimensions);
            _sink.Record(_operation, "Error", outcome == MetricOutcome.Error ? 1 : 0, _dimensions);
            _sink.Record(_operation, "Fault", outcome == MetricOutcome.Fault ? 1 : 0, _dimensions);
        }

        public void Dispose()
        {
            // Reading _emitted without Interlocked can only skip a call that Emit would reject
            // anyway.
            if (_autoEmit && _emitted == 0)
                Emit();
        }
    }
}
