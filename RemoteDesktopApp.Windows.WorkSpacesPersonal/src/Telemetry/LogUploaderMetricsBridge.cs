using System;
using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry
{
    /// <summary>
    /// Adapts the SDK's <see cref="ILogUploaderMetrics"/> to WSP's <see cref="IMetricsSink"/>.
    /// Lives in the launcher-owned Telemetry layer:
    /// CalmeNix.LogUploader is launcher-agnostic; this class knows about both types.
    ///
    /// All calls go to <see cref="IMetricsSink.Record"/> (the named-metric path).
    /// </summary>
    internal sealed class LogUploaderMetricsBridge : ILogUploaderMetrics
    {
        // Class-wide Operation for every metric this bridge emits.
        private const string Op = "AutoUpload";

        private readonly IMetricsSink _sink;

        public LogUploaderMetricsBridge(IMetricsSink sink)
        {
            // Unlike DcvSessionTelemetryAdapter, this bridge refuses a null sink, so every Record
            // below has a target.
            _sink = sink ?? throw new ArgumentNullException(nameof(sink));
        }

        // SDK emits one Result per cycle. Skip cycles that did nothing (no
        // files attempted) to keep the pipeline from accumulating noise. With
        // 288 cycles per healthy host per day, suppressing the no-op cycles
        // is the difference between a useful dashboard and a flooded one.
        public void ReportUploadCycleCompleted(UploadCycleResult result)
        {
            // A null result is ignored, not counted as a failure.
            if (result is null) return;
            // A cycle with zero files attempted emits neither a success nor a duration record.
            if (result.FilesAttempted == 0) return;

            // A cycle counts as a success only when both client and server error counts are zero.
            // A single error of either kind marks it failed.
            bool ok = result.ClientErrors == 0 && result.ServerErrors == 0;
            _sink.Record(Op, ok ? "CycleSuccess" : "CycleFailed", value: 1);
            // The duration is in milliseconds, so a 2.5 s cycle records 2500.
            _sink.Record(Op, "CycleDuration", value: result.CycleDuration.TotalMilliseconds);
        }

        public void ReportFileUploadCompleted(FileUploadResult result)
        {
            if (result is null) return;

            // Tag with LogType when the SDK knows it.
            _sink.Record(Op,
                result.IsSuccess ? "FileSuccess" : "FileFailed",
                value: 1,
                dimensions: result.LogType is null ? null : new System.Collections.Generic.Dictionary<string, string>
                {
                    ["logType"] = result.LogType,
                });
        }

        public void ReportPresignedUrlCompleted(PresignedUrlResult result)
        {
            if (result is null) return;
            // Exactly one of the success or failure counters is recorded per result.
            _sink.Record(Op,
                result.IsSuccess ? "PresignedUrlSuccess" : "PresignedUrlFailed",
                value: 1);
            // Latency is recorded for both successful and failed requests.
            _sink.Record(Op,
                "PresignedUrlLatency",
                value: result.Duration.TotalMilliseconds);
        }

        public void ReportLifecycleError(LogUploaderLifecycleEvent lifecycleEvent)
        {
            if (lifecycleEvent is null) return;
            // The lifecycle operation is sent as its ToString() name under the lowercase
            // "operation" key.
            _sink.Record(Op,
                "LifecycleError",
                value: 1,
                dimensions: new System.Collections.Generic.Dictionary<string, string>
                {
                    ["operation"] = lifecycleEvent.Operation.ToString(),
                });
        }

        // Liveness only; the cycle info already arrived via ReportUploadCycleCompleted.
        public void ReportHeartbeat(LogUploaderHeartbeat heartbeat)
        {
            if (heartbeat is null) return;
            _sink.Record(Op, "Heartbeat", value: 1);
            // This records the eligible file count as a gauge-like value, alongside the count of 1
            // for the heartbeat itself.
            _sink.Record(Op, "PendingFiles", value: heartbeat.EligibleFileCount);
        }
    }
}
