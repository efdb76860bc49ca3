/*
 * Deduplicates points whose metric name is in the throttled set. The first point for a
 * UniqueMetricKey is emitted at once with DedupeCount 0 and opens a window. Later matches within
 * the throttle period are held back, with the latest one kept as representative and a counter
 * raised. When a later batch finds the window expired, the representative is emitted with the
 * count folded in.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class ThrottleTracker
    {
        private readonly HashSet<string> _throttledMetrics;
        private readonly long _throttlePeriodMs;
        private readonly ConcurrentDictionary<UniqueMetricKey, (long LastRecordTimeMs, int DedupeCount, MetricPoint RepresentativePoint)> _tracker = new();

        internal ThrottleTracker(HashSet<string> throttledMetrics, TimeSpan throttlePeriod)
        {
            _throttledMetrics = throttledMetrics;
            _throttlePeriodMs = (long)throttlePeriod.TotalMilliseconds;
        }

        internal bool ShouldThrottle(MetricPoint point)
        {
            var primaryMetricName = point.Metrics.Keys.First();
            return _throttledMetrics.Contains(primaryMetricName);
        }

        internal List<MetricPoint> ProcessBatch(List<MetricPoint> incoming, long nowMs)
        {
            var result = new List<MetricPoint>();

            // Phase 1: drain expired entries and emit representative point with DedupeCount
            foreach (var key in _tracker.Keys)
            {
                if (!_tracker.TryGetValue(key, out var val))
                    continue;
                // The window is measured from the first emitted point, since duplicates never
                // advance LastRecordTimeMs.
                if (nowMs - val.LastRecordTimeMs < _throttlePeriodMs)
                    continue;

                // Trace: the first point is stored with count 0, two duplicates raise it to 2, and
                // the third point is emitted with DedupeCount 1. With no duplicates the count is
                // 0, giving -1, and nothing is emitted.
                var actualDupes = val.DedupeCount - 1;
                if (actualDupes >= 0)
                {
                    val.RepresentativePoint.AddDimension("DedupeCount", actualDupes.ToString());
                    result.Add(val.RepresentativePoint);
                }
                _tracker.TryRemove(key, out _);
            }

            // Phase 2: process incoming points
            foreach (var point in incoming)
            {
                if (!ShouldThrottle(point))
                {
                    result.Add(point);
                    continue;
                }

                var key = new UniqueMetricKey(point);
                var recordTime = point.RecordTime;

                // The factories also add to result, so points for fresh keys keep their incoming
                // order.
                _tracker.AddOrUpdate(
                    key,
                    addValueFactory: _ =>
                    {
                        point.AddDimension("DedupeCount", "0");
                        result.Add(point);
                        return (recordTime, 0, point);
                    },
                    updateValueFactory: (_, existing) =>
                    {
                        if (nowMs - existing.LastRecordTimeMs < _throttlePeriodMs)
                            return (existing.LastRecordTimeMs, existing.DedupeCount + 1, point);

                        point.AddDimension("DedupeCount", "0");
                        result.Add(point);
                        return (recordTime, 0, point);
                    });
            }

            return result;
        }
    }
}
