/*
 * Immutable payload for a session disconnect, read by DisconnectMetricsEmitter to pick the reason
 * and app disconnect action.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

public sealed class SessionDisconnectedEventArgs : EventArgs
{
    public string? Reason { get; }
    public SelfServiceDisconnectInfo? SelfServiceInfo { get; }
    public bool ApplicationShutdownRequested { get; }

    /// <summary>
    /// Non-null when the disconnect was driven by a heartbeat failure.
    /// </summary>
    public string? HeartbeatFailureReason { get; }

    /// <summary>
    /// Only reason is required and it may be null, which the emitter reports as "Unknown"; a
    /// heartbeat failure reason takes precedence over it.
    /// </summary>
    public SessionDisconnectedEventArgs(
        string? reason,
        SelfServiceDisconnectInfo? selfServiceInfo = null,
        bool applicationShutdownRequested = false,
        string? heartbeatFailureReason = null)
    {
        Reason = reason;
        SelfServiceInfo = selfServiceInfo;
        ApplicationShutdownRequested = applicationShutdownRequested;
        HeartbeatFailureReason = heartbeatFailureReason;
    }
}
