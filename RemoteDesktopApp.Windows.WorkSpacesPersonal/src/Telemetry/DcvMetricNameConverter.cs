using System;
using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry
{
    /// <summary>
    /// Translates DCV-Viewer-convention metric names (passed to
    /// <see cref="DcvWpf.ITelemetry"/> by the vendored DCV SDK) into the
    /// <c>(Operation, MetricName)</c> pair required by
    /// <see cref="Amazon.CalmeNix.Metrics.IMetricsSink.Record(string, string, double, System.Collections.Generic.Dictionary{string, string})"/>.
    ///
    /// The DCV Viewer convention packs both into a single name like
    /// <c>"Operation.metricName"</c>. This class splits on the FIRST <c>'.'</c>
    /// so a deeper name like <c>"Streaming.WebcamAutoAttach.Success"</c> yields
    /// <c>("Streaming", "WebcamAutoAttach.Success")</c>.
    /// </summary>
    internal static class DcvMetricNameConverter
    {
        /// <summary>
        /// Checked only against the name before "Operation." is stripped, so "Operation.Protocol.X"
        /// is not rejected and splits into ("Protocol", "X").
        /// </summary>
        private const string OperationPrefix = "Operation.";
        /// <summary>
        /// Unmapped names with this ordinal, case-sensitive prefix are rejected. "protocol.x" does
        /// not match and is split normally.
        /// </summary>
        private const string ProtocolPrefix = "Protocol.";

        // DCV viewer metric names that the backend expects under a different
        // Operation and/or metric name.
        private const string SetupSessionPeripheralsOperation = "SetupSessionPeripherals";
        /// <summary>
        /// Used with SetupSessionPeripheralsOperation so webcam auto-attach lands outside the
        /// Streaming operation.
        /// </summary>
        private const string AttachPersistedWebcamMetric = "AttachPersistedWebcam";
        /// <summary>
        /// Sent under the Session operation, not Streaming, next to SessionRtTime.
        /// </summary>
        private const string HardwareAccelerationActiveMetric = "HardwareAccelerationActive";

        // Phase-level metrics the DCV viewer emits via EmitTimer when using
        // the session-phase-timing pipeline. Each is reframed under the
        // Streaming operation alongside the other streaming metrics.
        private const string SessionThreadDispatchLatencyMetric = "SessionThreadDispatchLatency";
        /// <summary>
        /// Each of these names appears only as the metric half of a map entry whose operation is
        /// "Streaming". Renaming one changes the metric name the backend receives.
        /// </summary>
        private const string SessionThreadTaskTimeMetric = "SessionThreadTaskTime";
        private const string SessionThreadTaskCountMetric = "SessionThreadTaskCount";
        private const string SessionStartToThreadStartedMetric = "SessionStartToThreadStarted";
        private const string ThreadStartedToWindowLoadedMetric = "ThreadStartedToWindowLoaded";
        private const string WindowLoadedToProbeStartMetric = "WindowLoadedToProbeStart";
        private const string ProbeStartToProbeEndMetric = "ProbeStartToProbeEnd";
        private const string ProbeEndToConnectionEstablishedMetric = "ProbeEndToConnectionEstablished";
        private const string SessionStartToSuccessfulMetric = "SessionStartToSuccessful";
        private const string ConnectionEstablishedToDisplayChannelEstablishedMetric = "ConnectionEstablishedToDisplayChannelEstablished";
        private const string DisplayChannelEstablishedToClientReadyMetric = "DisplayChannelEstablishedToClientReady";
        private const string DisplayChannelEstablishedToServerLayoutMetric = "DisplayChannelEstablishedToServerLayout";
        private const string DisplayChannelEstablishedToFirstFrameMetric = "DisplayChannelEstablishedToFirstFrame";
        private const string ConnectionEstablishedToFirstFrameMetric = "ConnectionEstablishedToFirstFrame";
        private const string ConnectionEstablishedToSessionShownMetric = "ConnectionEstablishedToSessionShown";
        private const string FpsMetric = "Fps";
        private const string BandwidthMetric = "Bandwidth";
        private const string ActiveMetric = "Active";
        // Metric emitted when the first post-layout-change frame arrives.
        // Reframed under the Streaming operation so it lands alongside the
        // other streaming metrics.
        private const string FirstFrameAfterLayoutChangeMetric = "FirstFrameAfterLayoutChange";

        /// <summary>
        /// Splits a metric name into (operation, metricName).
        ///
        /// - Names with an explicit mapping use the mapped pair.
        /// - Unmapped "Protocol." names are rejected.
        /// - Long-form convention names ("Operation.FirstFrame") have the
        ///   "Operation." prefix stripped, then are split on the first '.'.
        /// - Single-token names (no '.') use the same string for both.
        /// </summary>
        public static bool TrySplit(string name, out string operation, out string metricName)
        {
            // Both outs are empty strings on every false return, so a caller that ignores the
            // result still never sees null.
            operation = string.Empty;
            metricName = string.Empty;

            // A null, empty or whitespace-only name is rejected before the map lookup, so Trim
            // below never runs on null.
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // Surrounding whitespace is ignored, so " Protocol.Streaming.Rtt " still hits the map.
            // Inner whitespace is kept.
            string trimmed = name.Trim();

            // Viewer-convention names with explicit pass-through mapping take
            // precedence over longer-form prefix handling.
            if (ViewerNameMap.TryGetValue(trimmed, out var mapped))
            {
                // The map lookup uses the default ordinal, case-sensitive comparer. A key must
                // match exactly after trimming.
                operation = mapped.operation;
                metricName = mapped.metricName;
                return true;
            }

            // This runs after the map lookup, so a "Protocol." name is kept only when it has an
            // explicit mapping. Adding a map entry is the only way to let a new one through.
            if (trimmed.StartsWith(ProtocolPrefix, StringComparison.Ordinal))
            {
                // Unmapped "Protocol.X" — drop so the summary log stays clean.
                return false;
            }

            // Strip the "Operation." prefix that some callers prepend to their
            // metric names. The remaining string goes through the parser below.
            if (trimmed.StartsWith(OperationPrefix, StringComparison.Ordinal))
            {
                // Only one prefix is removed. "Operation.Operation.X" becomes ("Operation", "X").
                trimmed = trimmed.Substring(OperationPrefix.Length);
            }

            // This is reached only when the name was exactly "Operation." after trimming, which
            // leaves nothing to split.
            if (trimmed.Length == 0)
            {
                return false;
            }

            // The split is on the first dot only, so "A.B.C" gives ("A", "B.C"), and "A..B" gives
            // ("A", ".B").
            int dotIdx = trimmed.IndexOf('.');
            if (dotIdx < 0)
            {
                // Single-token name: emit the same string in both slots.
                operation = trimmed;
                metricName = trimmed;
                return true;
            }

            // dotIdx is at least 0 here. A leading or trailing dot gives an empty half, which is
            // handled below.
            string left = trimmed.Substring(0, dotIdx);
            string right = trimmed.Substring(dotIdx + 1);

            // ".Foo" and "Foo." both give ("Foo", "Foo").
            if (left.Length == 0 || right.Length == 0)
            {
                // Malformed (".Foo" or "Foo.") — fall back to the non-empty
                // half so we don't drop the signal entirely.
                string fallback = left.Length == 0 ? right : left;
                // This is reached only when the name is a lone ".", because both halves are empty.
                if (fallback.Length == 0)
                {
                    return false;
                }
                // In the fallback the same token fills both slots, like a single-token name.
                operation = fallback;
                metricName = fallback;
                return true;
            }

            // In the normal case the operation is the text before the first dot and the metric is
            // everything after it.
            operation = left;
            metricName = right;
            return true;
        }

        // Map of DCV-viewer metric names whose Operation segment needs to differ
        // from the upstream viewer convention. Lookup happens before the generic
        // prefix/dot parsing so the rename takes precedence.
        private static readonly System.Collections.Generic.Dictionary<string, (string operation, string metricName)> ViewerNameMap =
            new System.Collections.Generic.Dictionary<string, (string, string)>
            {
                // Protocol.Probe.ReachableEndpointPercentage ->
                // Streaming.ReachableDCVEndpointPercentage so it lands on the
                // Streaming operation alongside Streaming.StreamingFallbackCount.
                ["Protocol.Probe.ReachableEndpointPercentage"] = ("Streaming", "ReachableDCVEndpointPercentage"),

                // Protocol.Connection.EndpointFallbackCount -> Streaming.StreamingFallbackCount.
                ["Protocol.Connection.EndpointFallbackCount"] = ("Streaming", "StreamingFallbackCount"),

                // Protocol.Streaming.FirstFrame -> Streaming.Streaming.
                ["Protocol.Streaming.FirstFrame"] = ("Streaming", "Streaming"),

                // Protocol.Streaming.FirstFrameDuplicate is kept apart from the
                // Streaming operation by remapping it under Ssig.
                ["Protocol.Streaming.FirstFrameDuplicate"] = ("Ssig", "Ssig"),

                // Protocol.Streaming.ConnectToFirstFrame -> Streaming.OpTime.
                ["Protocol.Streaming.ConnectToFirstFrame"] = ("Streaming", "OpTime"),

                // Protocol.Streaming.ConnectToFirstFrameDuplicate is kept apart from the
                // Streaming operation by remapping it under Ssig.
                ["Protocol.Streaming.ConnectToFirstFrameDuplicate"] = ("Ssig", "OpTime"),

                // Protocol.Streaming.Rtt -> Session.SessionRtTime.
                ["Protocol.Streaming.Rtt"] = ("Session", "SessionRtTime"),
                ["Protocol.Streaming.HardwareAcceleration"] = ("Session", HardwareAccelerationActiveMetric),

                // Protocol.Streaming.Statistics -> Streaming.InSessionStatitistics.
                ["Protocol.Streaming.Statistics"] = ("Streaming", "InSessionStatitistics"),

                // Protocol.Streaming.WebcamAutoAttach -> SetupSessionPeripherals.AttachPersistedWebcam.
                ["Protocol.Streaming.WebcamAutoAttach"] = (SetupSessionPeripheralsOperation, AttachPersistedWebcamMetric),

                // Protocol.Streaming.FileTransfer* error/fault ->
                // FileTransfer{Op}.{Error|Fault}.
                ["Protocol.Streaming.FileTransferUploadFile.Error"] = ("FileTransferUploadFile", "Error"),
                ["Protocol.Streaming.FileTransferUploadFile.Fault"] = ("FileTransferUploadFile", "Fault"),
                ["Protocol.Streaming.FileTransferDownloadFile.Error"] = ("FileTransferDownloadFile", "Error"),
                ["Protocol.Streaming.FileTransferDownloadFile.Fault"] = ("FileTransferDownloadFile", "Fault"),
                ["Protocol.Streaming.FileTransferListFiles.Error"] = ("FileTransferListFiles", "Error"),
                ["Protocol.Streaming.FileTransferListFiles.Fault"] = ("FileTransferListFiles", "Fault"),
                ["Protocol.Streaming.FileTransferCreateFolder.Error"] = ("FileTransferCreateFolder", "Error"),
                ["Protocol.Streaming.FileTransferCreateFolder.Fault"] = ("FileTransferCreateFolder", "Fault"),
                ["Protocol.Streaming.FileTransferRenameFile.Error"] = ("FileTransferRenameFile", "Error"),
                ["Protocol.Streaming.FileTransferRenameFile.Fault"] = ("FileTransferRenameFile", "Fault"),

                // Protocol.UI.MenuClick.FileTransfer -> MenuClick.FileTransfer.
                ["Protocol.UI.MenuClick.FileTransfer"] = ("MenuClick", "FileTransfer"),

                // Phase-level metrics the DCV SDK emits via EmitTimer. Reframed
                // under the Streaming operation.
                ["Protocol.Streaming.SessionThreadDispatchLatency"] = ("Streaming", SessionThreadDispatchLatencyMetric),
                ["Protocol.Streaming.SessionThreadTaskTime"] = ("Streaming", SessionThreadTaskTimeMetric),
                ["Protocol.Streaming.SessionThreadTaskCount"] = ("Streaming", SessionThreadTaskCountMetric),
                ["Protocol.Streaming.SessionStartToThreadStarted"] = ("Streaming", SessionStartToThreadStartedMetric),
                ["Protocol.Streaming.ThreadStartedToWindowLoaded"] = ("Streaming", ThreadStartedToWindowLoadedMetric),
                ["Protocol.Streaming.WindowLoadedToProbeStart"] = ("Streaming", WindowLoadedToProbeStartMetric),
                ["Protocol.Streaming.ProbeStartToProbeEnd"] = ("Streaming", ProbeStartToProbeEndMetric),
                ["Protocol.Streaming.ProbeEndToConnectionEstablished"] = ("Streaming", ProbeEndToConnectionEstablishedMetric),
                ["Protocol.Streaming.SessionStartToSuccessful"] = ("Streaming", SessionStartToSuccessfulMetric),
                ["Protocol.Streaming.ConnectionEstablishedToDisplayChannelEstablished"] = ("Streaming", ConnectionEstablishedToDisplayChannelEstablishedMetric),
                ["Protocol.Streaming.DisplayChannelEstablishedToClientReady"] = ("Streaming", DisplayChannelEstablishedToClientReadyMetric),
                ["Protocol.Streaming.DisplayChannelEstablishedToServerLayout"] = ("Streaming", DisplayChannelEstablishedToServerLayoutMetric),
                ["Protocol.Streaming.DisplayChannelEstablishedToFirstFrame"] = ("Streaming", DisplayChannelEstablishedToFirstFrameMetric),
                ["Protocol.Streaming.ConnectionEstablishedToFirstFrame"] = ("Streaming", ConnectionEstablishedToFirstFrameMetric),
                ["Protocol.Streaming.ConnectionEstablishedToSessionShown"] = ("Streaming", ConnectionEstablishedToSessionShownMetric),
                // FPS and bandwidth samples reframed under the Streaming operation.
                ["Protocol.Streaming.Fps"] = ("Streaming", FpsMetric),
                ["Protocol.Streaming.Bandwidth"] = ("Streaming", BandwidthMetric),
                // Emitted while a streaming session is active
                ["Protocol.Streaming.Active"] = ("Streaming", ActiveMetric),

                // Post-layout-change first-frame latency. Reframed under the Streaming
                // operation so it lands alongside the other streaming metrics.
                ["Protocol.Streaming.FirstFrameAfterLayoutChange"] = ("Streaming", FirstFrameAfterLayoutChangeMetric)
            };
    }
}
