/*
 * Collects settings with defaults and wires them into a pipeline. Build checks that a dimension
 * provider and a transport were set and creates a MetricsBatchPublisher, whose timer starts at
 * once. It then wraps the publisher in the MetricsSink that it returns. The diagnostic log goes to
 * both objects.
 */
namespace Amazon.CalmeNix.Metrics;

using System;
using System.Collections.Generic;
using Amazon.CalmeNix.Metrics.Internal;

/// <summary>
/// Builder for constructing a metrics pipeline.
/// </summary>
public sealed class MetricsSinkBuilder
{
    private TimeSpan _batchInterval = TimeSpan.FromSeconds(10);
    private TimeSpan _throttlePeriod = TimeSpan.FromMinutes(5);
    /// <summary>
    /// By default these metric names go through deduplication; TimedOperation's Error and Fault
    /// flags are among them.
    /// </summary>
    private HashSet<string> _throttledMetrics = new() { "Success", "Error", "Fault", "Crash", "UnhandledException" };
    private IDimensionProvider? _dimensionProvider;
    private IMetricsTransport? _transport;
    private IExceptionClassifier? _exceptionClassifier;
    private Action<MetricsLogLevel, string>? _diagnosticLog;
    /// <summary>
    /// Dimension values longer than this are cut to this many characters.
    /// </summary>
    private int _maxDimensionLength = 512;
    /// <summary>
    /// Sent as Version in each request and passed to PublishAsync.
    /// </summary>
    private int _apiVersion = 1;
    private bool _verbosePayload;

    public MetricsSinkBuilder WithDimensionProvider(IDimensionProvider provider)
    {
        _dimensionProvider = provider;
        return this;
    }

    public MetricsSinkBuilder WithTransport(IMetricsTransport transport)
    {
        _transport = transport;
        return this;
    }

    public MetricsSinkBuilder WithExceptionClassifier(IExceptionClassifier classifier)
    {
        _exceptionClassifier = classifier;
        return this;
    }

    public MetricsSinkBuilder WithDiagnosticLog(Action<MetricsLogLevel, string> log)
    {
        _diagnosticLog = log;
        return this;
    }

    /// <summary>
    /// When enabled, each metric enqueue is logged at Debug severity with op name, metric name,
    /// value, and full dimension map. Most verbose Metrics logging — use for investigating when
    /// metrics arrive at the transport but not at a dashboard.
    /// </summary>
    public MetricsSinkBuilder WithVerbosePayload(bool enabled = true)
    {
        // The per-point Debug log runs in the publisher when a batch is sent, after throttling.
        _verbosePayload = enabled;
        return this;
    }

    public MetricsSinkBuilder WithBatchInterval(TimeSpan interval)
    {
        _batchInterval = interval;
        return this;
    }

    public MetricsSinkBuilder WithThrottlePeriod(TimeSpan period)
    {
        _throttlePeriod = period;
        return this;
    }

    public MetricsSinkBuilder WithThrottledMetrics(params string[] metricNames)
    {
        // Replaces the whole set; calling it with no names leaves nothing throttled.
        _throttledMetrics = new HashSet<string>(metricNames);
        return this;
    }

    public MetricsSinkBuilder WithMaxDimensionLength(int maxLength)
    {
        _maxDimensionLength = maxLength;
        return this;
    }

    public MetricsSinkBuilder WithApiVersion(int version)
    {
        _apiVersion = version;
        return this;
    }

    public IMetricsSink Build()
    {
        if (_dimensionProvider is null)
            throw new InvalidOperationException("IDimensionProvider is required. Call WithDimensionProvider().");
        if (_transport is null)
            throw new InvalidOperationException("IMetricsTransport is required. Call WithTransport().");

        // Each Build makes a separate publisher and timer, so two sinks from one builder batch
        // independently.
        var publisher = new MetricsBatchPublisher(
            _transport,
            _batchInterval,
            _throttlePeriod,
            _throttledMetrics,
            _apiVersion,
            _diagnosticLog,
            _verbosePayload);

        return new MetricsSink(
            _dimensionProvider,
            publisher,
            _exceptionClassifier,
            _maxDimensionLength,
            _diagnosticLog);
    }
}
