using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Emits the session disconnect metric family: <c>Session/Disconnect</c>, then either
/// <c>Session/UserDisconnect</c> or <c>Session/ProtocolDisconnect</c> depending on the reason
/// category, then <c>Session/WorkspaceDisconnect</c> with the protocol disconnect code, the
/// app disconnect action, the protocol version and the protocol name. <c>Streaming/Fault</c>
/// is added for the NetworkError and SessionTimeout categories.
/// </summary>
internal static class DisconnectMetricsEmitter
{
    private const string ProtocolNameDcv = "DCV";

    /// <summary>
    /// Never throws: any failure while building or recording the metrics is swallowed so disconnect
    /// handling carries on. A null Reason with no heartbeat failure is reported as "Unknown", which
    /// maps to the Generic category.
    /// </summary>
    public static void Emit(IMetricsSink metricsSink, SessionDisconnectedEventArgs args)
    {
        try
        {
            // Heartbeat-failure close: report a synthetic reason so heartbeat teardowns
            // can be told apart from other closes.
            string reason;
            if (args.HeartbeatFailureReason is not null)
            {
                reason = "HeartbeatFailure";
            }
            else
            {
                // "Unknown" has no entry in the mapper, so it falls to Generic and is counted
                // under ProtocolDisconnect, not UserDisconnect.
                reason = args.Reason ?? "Unknown";
            }
            DisconnectReasonCategory reasonCategory = DisconnectReasonMapper.FromReason(reason);

            metricsSink.Record(
                "Session",
                "Disconnect",
                1,
                new Dictionary<string, string> { ["Reason"] = reason });

            // Partition by whether the user initiated the disconnect.
            if (reasonCategory == DisconnectReasonCategory.UserInitiated)
            {
                metricsSink.Record(
                    "Session",
                    "UserDisconnect",
                    1,
                    new Dictionary<string, string> { ["Reason"] = reason });
            }
            else
            {
                metricsSink.Record(
                    "Session",
                    "ProtocolDisconnect",
                    1,
                    new Dictionary<string, string> { ["Reason"] = reason });
            }

            // ProtocolDisconnectCode carries the same reason string as the Reason dimension. When
            // the library reports no client version, ProtocolVersion falls back to the protocol
            // name "DCV", so the dimension is never null.
            metricsSink.Record(
                "Session",
                "WorkspaceDisconnect",
                1,
                new Dictionary<string, string>
                {
                    ["ProtocolDisconnectCode"] = reason,
                    ["AppDisconnectAction"] = DeriveAppDisconnectAction(args, reasonCategory),
                    ["ProtocolVersion"] = DcvWpf.Dcv.LibraryInformation.ClientVersion?.ToString()
                        ?? ProtocolNameDcv,
                    ["ProtocolName"] = ProtocolNameDcv,
                });

            // Streaming/Fault: infrastructure failures only.
            if (reasonCategory == DisconnectReasonCategory.NetworkError
                || reasonCategory == DisconnectReasonCategory.SessionTimeout)
            {
                metricsSink.Record(
                    "Streaming",
                    "Fault",
                    1,
                    new Dictionary<string, string> { ["Reason"] = reason });
            }
        }
        catch
        {
            // Telemetry must never break disconnect handling.
        }
    }

    /// <summary>
    /// Derives the app disconnect action: application exit first, then the self-service
    /// action, then heartbeat failure; otherwise the reason category decides between a
    /// user close and a protocol disconnect.
    /// </summary>
    private static string DeriveAppDisconnectAction(
        SessionDisconnectedEventArgs args,
        DisconnectReasonCategory category)
    {
        // Order sets priority: an app exit outranks a self-service action, and both outrank a
        // heartbeat failure, even when more than one is set on the same args.
        if (args.ApplicationShutdownRequested)
            return "Exit";

        if (args.SelfServiceInfo is not null)
            return args.SelfServiceInfo.ActionType;

        if (args.HeartbeatFailureReason is not null)
            return "HeartbeatFailure";

        return category == DisconnectReasonCategory.UserInitiated
            ? "UserClosed"
            : "ProtocolDisconnect";
    }
}
