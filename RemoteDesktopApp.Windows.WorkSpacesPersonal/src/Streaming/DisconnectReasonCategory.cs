namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Classified category for a workspace disconnect reason, used to pick
/// the localized title, description, and action buttons for the
/// post-disconnect screen.
/// </summary>
public enum DisconnectReasonCategory
{
    /// <summary>
    /// Reason did not match any known pattern.
    /// </summary>
    Generic,

    /// <summary>
    /// The end user initiated the disconnect (switch workspace, switch
    /// registration, etc.). Not an error.
    /// </summary>
    UserInitiated,

    /// <summary>Idle-inactivity disconnect.</summary>
    IdleTimeout,

    /// <summary>
    /// Another session replaced this one.
    /// </summary>
    SessionTaken,

    /// <summary>
    /// Network-level loss of connection (socket exit,
    /// "Connection refused", etc.).
    /// </summary>
    NetworkError,

    /// <summary>Server-side session expiration / timeout for non-idle reasons.</summary>
    SessionTimeout,

    /// <summary>User's screen got locked.</summary>
    ScreenLock,

    /// <summary>
    /// Auth failure after a successful launch.
    /// </summary>
    AuthFailure,

    /// <summary>Account issue (tenancy / subscription / directory sync problem).</summary>
    AccountIssue,

    /// <summary>Mid-session DCV SDK or server protocol upgrade required.</summary>
    UpdateRequired,

    /// <summary>
    /// Server reported a server-initiated disconnect without a
    /// distinguishable trigger.
    /// </summary>
    ServerInitiated,
}
