using System;
using System.Collections.Generic;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry
{
    /// <summary>
    /// Implements the vendored <see cref="DcvWpf.ITelemetry"/> contract by
    /// forwarding to <see cref="IMetricsSink"/>, which lands metrics in the
    /// SDK's telemetry store for upload.
    ///
    /// The SDK's <see cref="IMetricsSink"/> exposes a single
    /// <c>Record(op, name, value, dims)</c> overload — there is no separate
    /// unit / outcome / duration variant — so the latter two parameters are
    /// encoded as dimensions:
    ///
    ///   - <see cref="EmitGauge"/> stamps <c>Unit = unit.ToString()</c>
    ///     so downstream queries can still disambiguate counts vs percentages.
    ///   - <see cref="EmitEvent"/> stamps <c>Outcome = outcome.ToString()</c>.
    ///   - <see cref="EmitTimer"/> uses the same record path as a counter
    ///     (the SDK has no separate duration vocabulary).
    /// </summary>
    internal sealed class DcvSessionTelemetryAdapter : DcvWpf.ITelemetry
    {
        private const string UnitDimension = "Unit";
        private const string OutcomeDimension = "Outcome";
        /// <summary>
        /// This must match the metric half produced by the converter for
        /// "Protocol.Streaming.Statistics", including its spelling. The match is on the metric
        /// only, so "X.InSessionStatitistics" also gets the host snapshot.
        /// </summary>
        private const string InSessionStatisticsMetric = "InSessionStatitistics";

        private readonly IMetricsSink _metricsSink;
        private readonly Amazon.CalmeNix.ILogger _logger;
        /// <summary>
        /// Optional. When absent, statistics samples are recorded without the Cpu, Memory and
        /// IdleCpu dimensions.
        /// </summary>
        private readonly IProcessMetrics? _processMetrics;

        /// <param name="metricsSink">
        /// SDK metrics sink. When null, every Emit* call is a silent no-op, so
        /// the adapter is safe to construct before the SDK has finished
        /// initializing.
        /// </param>
        public DcvSessionTelemetryAdapter(
            IMetricsSink metricsSink,
            Amazon.CalmeNix.ILogger? logger = null,
            IProcessMetrics? processMetrics = null)
        {
            _metricsSink = metricsSink;
            _logger = logger;
            _processMetrics = processMetrics;
        }

        public void EmitCounter(
            string metricName,
            long value,
            IDictionary<string, string>? dimensions = null)
        {
            // Every Emit* method checks the sink before parsing the name, so without a sink
            // nothing is parsed or logged.
            if (_metricsSink is null)
            {
                return;
            }

            // A rejected name, such as an unmapped "Protocol." name or a blank one, is only
            // debug-logged. The metric is dropped.
            if (!DcvMetricNameConverter.TrySplit(metricName, out string operation, out string metric))
            {
                _logger?.Debug($"[DcvTelemetry] Ignoring counter with unusable name '{metricName}'");
                return;
            }

            // The caller's dictionary is copied, so the keys added below never leak back into it.
            // The copy is null when the caller passed null.
            var dims = CopyDimensions(dimensions);

            // The DCV SDK's InSessionStatitistics metric carries only the FPS value; the
            // client itself is the only place that can sample host CPU/memory and this
            // machine's idle-time baseline, so piggy-back the snapshot onto the same
            // record when the SDK emits a statistics sample.
            if (metric == InSessionStatisticsMetric && _processMetrics != null)
            {
                // The bag is created only when the snapshot is added, so a plain counter with no
                // dimensions still reaches the sink with null.
                dims ??= new Dictionary<string, string>();
                // Invariant culture keeps the decimal separator as '.', giving "12.5" rather than
                // "12,5" on machines with a comma locale. A caller key named Cpu, Memory or
                // IdleCpu is overwritten.
                dims["Cpu"] = _processMetrics.CpuPercent.ToString(System.Globalization.CultureInfo.InvariantCulture);
                dims["Memory"] = _processMetrics.MemoryMb.ToString(System.Globalization.CultureInfo.InvariantCulture);
                dims["IdleCpu"] = _processMetrics.IdleCpuPercent.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            _metricsSink.Record(operation, metric, value, dims);
        }

        public void EmitGauge(
            string metricName,
            double value,
            DcvWpf.MetricUnit unit,
            IDictionary<string, string>? dimensions = null)
        {
            if (_metricsSink is null)
            {
                return;
            }

            if (!DcvMetricNameConverter.TrySplit(metricName, out string operation, out string metric))
            {
                _logger?.Debug($"[DcvTelemetry] Ignoring gauge with unusable name '{metricName}'");
                return;
            }

            // Unit is folded into the dimensions bag; the SDK has no MetricValue.Unit slot.
            var dims = CopyDimensions(dimensions) ?? new Dictionary<string, string>();
            // This always overwrites any caller-supplied "Unit" key, and the bag is never null
            // here.
            dims[UnitDimension] = unit.ToString();

            _metricsSink.Record(operation, metric, value, dims);
        }

        public void EmitEvent(
            string metricName,
            DcvWpf.MetricOutcome outcome,
            IDictionary<string, string>? dimensions = null)
        {
            if (_metricsSink is null)
            {
                return;
            }

            if (!DcvMetricNameConverter.TrySplit(metricName, out string operation, out string metric))
            {
                _logger?.Debug($"[DcvTelemetry] Ignoring event with unusable name '{metricName}'");
                return;
            }

            // Outcome is folded into the dimensions bag; the SDK has no outcome slot.
            // Sink requires numeric value, so use 1 as "this event happened".
            var dims = CopyDimensions(dimensions) ?? new Dictionary<string, string>();
            // This always overwrites any caller-supplied "Outcome" key.
            dims[OutcomeDimension] = outcome.ToString();

            // The value is always 1, so the outcome dimension is the only thing that tells events
            // with the same name apart.
            _metricsSink.Record(operation, metric, value: 1, dimensions: dims);
        }

        public void EmitTimer(string metricName, long value, IDictionary<string, string>? dimensions = null)
        {
            if (_metricsSink is null)
            {
                return;
            }

            if (!DcvMetricNameConverter.TrySplit(metricName, out string operation, out string metric))
            {
                _logger?.Debug($"[DcvTelemetry] Ignoring timer with unusable name '{metricName}'");
                return;
            }

            var dims = CopyDimensions(dimensions);
            // No unit or outcome dimension is added, so a timer record has the same shape as a
            // counter record with the same name.
            _metricsSink.Record(operation, metric, value, dims);
        }

        /// <summary>
        /// Neither stopwatch method records anything to the sink.
        /// </summary>
        public void SetStopWatch(string metricName)
        {
            // Stopwatch state is not tracked by this adapter; the call is only logged.
            _logger?.Debug($"[DcvTelemetry] SetStopWatch not yet forwarded: '{metricName}'");
        }

        public void ResetStopWatchAndEmit(
            string metricName,
            DcvWpf.MetricOutcome outcome,
            IDictionary<string, string>? dimensions = null)
        {
            // See SetStopWatch — same rationale.
            _logger?.Debug($"[DcvTelemetry] ResetStopWatchAndEmit not yet forwarded: '{metricName}'");
        }

        /// <summary>
        /// The copy is shallow. Null stays null, so callers that need a bag must supply one with ??
        /// themselves.
        /// </summary>
        private static Dictionary<string, string>? CopyDimensions(IDictionary<string, string>? dimensions)
            => dimensions is null ? null : new Dictionary<string, string>(dimensions);
    }
}
