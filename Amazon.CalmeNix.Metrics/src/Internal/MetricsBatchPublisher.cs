/*
 * Queues metric points and ships them in batches through the transport. A timer started in the
 * constructor, and also Flush, call PublishBatch. PublishBatch swaps out the queue under a lock,
 * runs it through the ThrottleTracker, serializes the surviving points, gzips the JSON and hands
 * it to IMetricsTransport.PublishAsync. Timer ticks fire and forget; Flush and Dispose wait up to
 * five seconds for the publish. Publish results are only logged, so a rejected or failed batch is
 * not requeued.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Threading.Tasks;
    using System.Timers;

    internal sealed class MetricsBatchPublisher : IDisposable
    {
        /// <summary>
        /// Upper bound for a waiting publish; on timeout Task.Wait returns false and the method
        /// moves on.
        /// </summary>
        private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(5);

        private readonly IMetricsTransport _transport;
        private readonly System.Timers.Timer _timer;
        private readonly ThrottleTracker _throttleTracker;
        private readonly int _apiVersion;
        private readonly Action<MetricsLogLevel, string>? _log;
        private readonly bool _verbosePayload;
        private readonly JsonSerializerOptions _jsonOptions;

        private volatile bool _disposed;
        private readonly List<MetricPoint> _queue = new();
        private readonly object _lock = new();

        internal MetricsBatchPublisher(
            IMetricsTransport transport,
            TimeSpan batchInterval,
            TimeSpan throttlePeriod,
            HashSet<string> throttledMetrics,
            int apiVersion,
            Action<MetricsLogLevel, string>? log = null,
            bool verbosePayload = false)
        {
            _transport = transport;
            _apiVersion = apiVersion;
            _log = log;
            _verbosePayload = verbosePayload;
            _jsonOptions = new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            _throttleTracker = new ThrottleTracker(throttledMetrics, throttlePeriod);

            _timer = new System.Timers.Timer
            {
                Interval = batchInterval.TotalMilliseconds,
                AutoReset = true,
                Enabled = true
            };
            // With AutoReset and Enabled set, ticks start at construction and repeat every batch
            // interval; the handler runs on a thread-pool thread.
            _timer.Elapsed += (_, _) => PublishBatch(wait: false);
        }

        internal void Enqueue(MetricPoint point)
        {
            lock (_lock)
            {
                // After Dispose, points are dropped without notice; the check sits under the same
                // lock Dispose uses to set the flag.
                if (!_disposed)
                    _queue.Add(point);
            }
        }

        internal void Flush() => PublishBatch(wait: true);

        /// <summary>
        /// Publishes a wire-format request.
        /// </summary>
        private void PublishBatch(bool wait)
        {
            List<MetricPoint> toEmit;
            int pendingCount;
            lock (_lock)
            {
                var batch = new List<MetricPoint>(_queue);
                _queue.Clear();
                pendingCount = batch.Count;
                var nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // Throttling runs under the lock so the tracker's state is updated by one batch at
                // a time, with one timestamp for the whole batch.
                toEmit = _throttleTracker.ProcessBatch(batch, nowMs);
            }

            if (pendingCount > 0)
                _log?.Invoke(MetricsLogLevel.Info, $"[Metrics] Processing {pendingCount} metric(s)");

            if (toEmit.Count == 0)
                return;

            // The points are serialized first and then embedded as a string in MetricReport, so
            // the outer JSON holds them as an escaped string.
            var metricReport = JsonSerializer.Serialize(toEmit, _jsonOptions);

            var request = new MetricRequest
            {
                MetricReport = metricReport,
                Version = _apiVersion
            };

            var json = JsonSerializer.Serialize(request, _jsonOptions);

            var gzipped = GzipHelper.Compress(json);

            if (_verbosePayload)
            {
                foreach (var point in toEmit)
                {
                    // This per-point logging happens at send time and after throttling, not at
                    // enqueue.
                    var firstMetric = point.Metrics.First();
                    var dims = string.Join(", ", point.Dimensions.Select(kv => $"{kv.Key}={kv.Value}"));
                    _log?.Invoke(MetricsLogLevel.Debug,
                        $"[Metrics] Point: op={point.Op} metric={firstMetric.Key}:{firstMetric.Value} dims=[{dims}]");
                }
            }

            _log?.Invoke(MetricsLogLevel.Info, $"[Metrics] Sending {toEmit.Count} metric(s) ({gzipped.Length} bytes gzipped)");

            var publishTask = _transport.PublishAsync(gzipped, _apiVersion);

            if (wait)
            {
                try { publishTask.Wait(FlushTimeout); }
                catch (Exception ex)
                {
                    _log?.Invoke(MetricsLogLevel.Warning,
                        "[Metrics] Flush publish did not complete: " + (ex.InnerException?.Message ?? ex.Message));
                }
            }

            // The continuation only logs; it is attached whether or not Flush already waited.
            publishTask.ContinueWith(t =>
            {
                try
                {
                    // The checks run in order: a true result is success, and a fault logs the
                    // inner exception. Anything else, such as a false result or cancellation, is
                    // logged as rejected.
                    if (t.IsCompletedSuccessfully && t.Result)
                    {
                        _log?.Invoke(MetricsLogLevel.Info, $"[Metrics] Publish succeeded ({toEmit.Count} metrics)");
                    }
                    else if (t.IsFaulted)
                    {
                        _log?.Invoke(MetricsLogLevel.Warning,
                            "[Metrics] Publish failed: " + t.Exception?.InnerException?.Message);
                    }
                    else
                    {
                        _log?.Invoke(MetricsLogLevel.Warning, "[Metrics] Publish returned false — transport rejected payload");
                    }
                }
                catch { /* diagnostics must not throw */ }
            }, TaskScheduler.Default);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_disposed) return;
                // Setting the flag under the lock stops Enqueue before the timer stops; a second
                // Dispose returns here.
                _disposed = true;
            }
            _timer.Stop();
            _timer.Dispose();
            // Final waiting publish of whatever was queued, plus any throttle windows that have
            // expired.
            PublishBatch(wait: true);
        }
    }
}
