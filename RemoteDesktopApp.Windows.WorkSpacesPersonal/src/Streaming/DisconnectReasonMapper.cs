/*
 * Turns a raw disconnect reason string into a DisconnectReasonCategory by looking it up, ignoring
 * case, in a fixed table. Null, blank or unknown reasons fall back to Generic.
 * DisconnectMetricsEmitter passes in either the event's Reason or the synthetic
 * "HeartbeatFailure", and uses the category to split user from protocol disconnects and to decide
 * on Streaming/Fault rows.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

public static class DisconnectReasonMapper
{
    /// <summary>
    /// Keys compare with OrdinalIgnoreCase, so "evicted" and "EVICTED" both give SessionTaken. The
    /// indexer form of initializer assigns rather than adds, so a key repeated here in any casing
    /// silently replaces the earlier entry instead of throwing.
    /// </summary>
    private static readonly Dictionary<string, DisconnectReasonCategory> Map = new(StringComparer.OrdinalIgnoreCase)
    {
        ["DisconnectByUser"] = DisconnectReasonCategory.UserInitiated,
        ["DisconnectionRequested"] = DisconnectReasonCategory.UserInitiated,
        ["NoError"] = DisconnectReasonCategory.Generic,

        // DCV disconnect reasons
        ["Evicted"] = DisconnectReasonCategory.SessionTaken,
        ["IdleTimeoutExpired"] = DisconnectReasonCategory.IdleTimeout,
        ["TransportError"] = DisconnectReasonCategory.NetworkError,
        ["NetworkError"] = DisconnectReasonCategory.NetworkError,
        ["Closed"] = DisconnectReasonCategory.Generic,
        ["ServerClosed"] = DisconnectReasonCategory.ServerInitiated,
        ["Timeout"] = DisconnectReasonCategory.SessionTimeout,

        // Host state codes
        ["HOST_STATE_CODE_OS_AUTH_FAILURE"] = DisconnectReasonCategory.AuthFailure,
        ["HOST_STATE_CODE_OS_CRYPTO_ERROR"] = DisconnectReasonCategory.AuthFailure,
        ["HOST_STATE_CODE_SESSION_STEAL"] = DisconnectReasonCategory.SessionTaken,
        ["HOST_STATE_CODE_NETWORK_DISCONNECT"] = DisconnectReasonCategory.NetworkError,
        ["HOST_STATE_CODE_SERVER_CLOSE"] = DisconnectReasonCategory.ServerInitiated,
        ["HOST_STATE_CODE_OS_PROCESS_ERROR"] = DisconnectReasonCategory.Generic,
        ["HOST_STATE_CODE_OS_SESSION_ERROR"] = DisconnectReasonCategory.AccountIssue,
        ["HOST_STATE_CODE_VERSION_MISMATCH"] = DisconnectReasonCategory.UpdateRequired,
        ["HOST_STATE_CODE_SCREEN_LOCK"] = DisconnectReasonCategory.ScreenLock,
        ["HOST_STATE_CODE_LOG_OFF"] = DisconnectReasonCategory.UserInitiated,

        // Synthetic reasons set by client code
        ["HeartbeatFailure"] = DisconnectReasonCategory.SessionTimeout,
    };

    public static DisconnectReasonCategory FromReason(string? rawReason)
    {
        // Null, empty and whitespace-only strings all map to Generic without touching the table.
        if (string.IsNullOrWhiteSpace(rawReason))
            return DisconnectReasonCategory.Generic;

        return Map.TryGetValue(rawReason, out DisconnectReasonCategory category)
            ? category
            : DisconnectReasonCategory.Generic;
    }
}
