/*
 * Defines the JSON shape of one metric point and of the request that wraps a serialized batch; the
 * publisher serializes a list of points into MetricReport, then serializes the request.
 */
namespace Amazon.CalmeNix.Metrics.Internal
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    internal sealed class MetricPoint
    {
        [JsonPropertyName("op")]
        public string Op { get; }

        [JsonPropertyName("recordTime")]
        public long RecordTime { get; }

        [JsonPropertyName("metrics")]
        public Dictionary<string, string> Metrics { get; }

        [JsonPropertyName("dimensions")]
        public Dictionary<string, string> Dimensions { get; }

        public MetricPoint(string op, long recordTime, string metricName, string metricValue,
            Dictionary<string, string> dimensions)
        {
            Op = op;
            RecordTime = recordTime;
            // Each point carries exactly one metric; ThrottleTracker and UniqueMetricKey read only
            // the first entry.
            Metrics = new Dictionary<string, string> { [metricName] = metricValue };
            Dimensions = dimensions;
        }

        /// <summary>
        /// Mutates the dictionary passed to the constructor, which MetricsSink builds fresh for
        /// each point.
        /// </summary>
        internal void AddDimension(string key, string value) => Dimensions[key] = value;
    }

    internal sealed class MetricRequest
    {
        [JsonPropertyName("Version")]
        public int Version { get; set; }

        [JsonPropertyName("MetricReport")]
        public string MetricReport { get; set; } = string.Empty;
    }
}
