namespace EUCRemoteDesktopLib.Internal.Telemetry
{
    using System;
    using Amazon.CalmeNix.Metrics;
    using global::EUCRemoteDesktopLib.Internal.Exceptions;
    using global::EUCRemoteDesktopLib.Models.Errors;

    /// <summary>
    /// Lifecycle wrapper for timed operations that defaults to <c>Fault</c> on dispose unless
    /// explicitly marked otherwise, so newly added early returns can't silently report success.
    /// </summary>
    internal sealed class MetricScope : IDisposable
    {
        private readonly ITimedOperation? _operation;
        private readonly ErrorCode[] _knownErrors;
        private bool _outcomeSet;

        /// <summary>
        /// A null sink gives a null operation, making every later call a no-op.
        /// </summary>
        internal MetricScope(IMetricsSink? metrics, string operationName, ErrorCode[] knownErrors)
        {
            _operation = metrics?.Time(operationName);
            _knownErrors = knownErrors;
        }

        internal void SetSuccess()
        {
            _outcomeSet = true;
            _operation?.SetOutcome(MetricOutcome.Success);
        }

        /// <summary>
        /// Useful for adding unexpected dimensions in success paths
        /// </summary>
        internal void AddDimension(string key, string value)
        {
            _operation?.AddDimension(key, value);
        }

        /// <summary>
        /// Error only for client exceptions whose code is listed in knownErrors; all others,
        /// including unlisted codes, count as Fault.
        /// </summary>
        internal void SetException(Exception exception)
        {
            _outcomeSet = true;
            // Dimensions go on before the outcome is set.
            MetricsHelper.AddExceptionDimensions(_operation, exception);

            if (exception is WorkspacesClientException wce
                && Array.Exists(_knownErrors, e => e == wce.ErrorCode))
            {
                _operation?.SetOutcome(MetricOutcome.Error);
            }
            else
            {
                _operation?.SetOutcome(MetricOutcome.Fault);
            }
        }

        /// <summary>
        /// Reports Fault unless SetSuccess or SetException was called first, then ends the timing.
        /// </summary>
        public void Dispose()
        {
            if (!_outcomeSet)
            {
                _operation?.SetOutcome(MetricOutcome.Fault);
            }

            _operation?.Dispose();
        }
    }
}
