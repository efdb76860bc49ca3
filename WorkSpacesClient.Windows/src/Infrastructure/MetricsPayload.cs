namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// The body of a metrics post: the metric report, already serialized, and the API version.
    /// </summary>
    internal sealed class MetricsPayload<TReport, TVersion>
    {
        public MetricsPayload(TReport metricReport, TVersion version)
        {
            MetricReport = metricReport;
            Version = version;
        }

        public TVersion Version { get; }

        public TReport MetricReport { get; }
    }
}
