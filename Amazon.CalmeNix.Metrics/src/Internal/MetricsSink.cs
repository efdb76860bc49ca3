/*
 * Implements IMetricsSink. Record merges provider, operation and caller dimensions into a fresh
 * map, formats the value and enqueues a MetricPoint on the batch publisher. Time and TimeManual
 * hand out TimedOperation objects that report back through Record. After Dispose, which also
 * disposes the publisher, Record does nothing and Time and TimeManual return NullTimedOperation.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal sealed class MetricsSink : IMetricsSink
    {
        private readonly IDimensionProvider _dimensionProvider;
        private readonly MetricsBatchPublisher _publisher;
        private readonly IExceptionClassifier? _exceptionClassifier;
        private readonly int _maxDimensionLength;
        private readonly Action<MetricsLogLevel, string>? _log;
        private volatile bool _disposed;

        internal MetricsSink(
            IDimensionProvider dimensionProvider,
            MetricsBatchPublisher publisher,
            IExceptionClassifier? exceptionClassifier,
            int maxDimensionLength,
            Action<MetricsLogLevel, string>? log = null)
        {
            _dimensionProvider = dimensionProvider;
            _publisher = publisher;
            _exceptionClassifier = exceptionClassifier;
            _maxDimensionLength = maxDimensionLength;
            _log = log;
        }

        public void Record(string operation, string metricName, double value,
            Dictionary<string, string>? dimensions = null)
        {
            if (_disposed) return;

            _log?.Invoke(MetricsLogLevel.Debug, $"Recording Metric-> {operation}::{metricName}={value}");
            var mergedDimensions = BuildDimensions(operation, dimensions);
            var recordTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            // Invariant formatting keeps the decimal point stable across locales, so 1234.5 is
            // sent as "1234.5" rather than "1234,5".
            var metricValue = value.ToString(CultureInfo.InvariantCulture);
            var point = new MetricPoint(operation, recordTime, metricName, metricValue, mergedDimensions);
            _publisher.Enqueue(point);
        }

        public ITimedOperation Time(string operation)
        {
            if (_disposed) return NullTimedOperation.Instance;
            return new TimedOperation(this, operation, _exceptionClassifier, autoEmit: true);
        }

        public ITimedOperation TimeManual(string operation)
        {
            if (_disposed) return NullTimedOperation.Instance;
            return new TimedOperation(this, operation, _exceptionClassifier, autoEmit: false);
        }

        public void Flush() => _publisher.Flush();

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _publisher.Dispose();
        }

        private Dictionary<string, string> BuildDimensions(string operation,
            Dictionary<string, string>? callerDims)
        {
            Dictionary<string, string> merged;
            try
            {
                // A copy is taken so per-point edits such as DedupeCount never touch the
                // dictionary the provider returned. A throwing provider falls back to an empty map
                // instead of losing the metric.
                merged = new Dictionary<string, string>(_dimensionProvider.GetDimensions());
            }
            catch (Exception ex)
            {
                _log?.Invoke(MetricsLogLevel.Warning, $"[Metrics] GetDimensions() threw: {ex.Message}");
                merged = new Dictionary<string, string>();
            }

            // Precedence: a provider value for Operation beats the operation argument, and caller
            // dimensions overwrite both.
            merged.TryAdd("Operation", operation);

            if (callerDims is not null)
            {
                foreach (var kvp in callerDims)
                    merged[kvp.Key] = kvp.Value;
            }

            // Keys are snapshotted with ToArray because the loop assigns into the dictionary; with
            // the default limit of 512, a 600-character value keeps its first 512 characters.
            foreach (var key in merged.Keys.ToArray())
            {
                var val = merged[key];
                if (val != null && val.Length > _maxDimensionLength)
                    merged[key] = val[.._maxDimensionLength];
            }

            return merged;
        }
    }
}
