/*
 * Passes metric values to a process-wide sink that callers assign; while Sink is null, each Emit
 * records nothing.
 */
namespace EUCRemoteDesktopLib.Internal.Telemetry
{
    using System.Collections.Generic;
    using System.Linq;
    using Amazon.CalmeNix.Metrics;

    internal static class Metric
    {
        internal static IMetricsSink? Sink { get; set; }

        internal static void Emit(string operation, string metricName, float value,
            params KeyValuePair<string, string>[] dimensions)
        {
            // Duplicate dimension keys make ToDictionary throw, and an empty dimension list passes
            // null instead of an empty dictionary.
            var dims = dimensions.Length > 0 ? dimensions.ToDictionary(kv => kv.Key, kv => kv.Value) : null;
            Sink?.Record(operation, metricName, value, dims);
        }
    }
}
