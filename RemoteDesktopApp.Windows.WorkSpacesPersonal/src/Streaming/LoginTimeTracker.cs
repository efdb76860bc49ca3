using System.Diagnostics;

using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Tracks time from session creation (login start) to session ready.
///
/// <para>The metric name is <c>LoginTime</c>, or <c>LoginWithStartTime</c> once
/// <see cref="SetIncludesWorkspaceStart"/> was called; smart-card logins use the
/// <c>SmartCard</c> variants. Every row carries a <c>Reconnect</c> dimension.</para>
/// </summary>
internal sealed class LoginTimeTracker
{
    /// <summary>
    /// The stopwatch starts when the tracker is constructed, so StartNew marks login start.
    /// </summary>
    private readonly IMetricsSink _metricsSink;
    private readonly bool _isReconnect;
    private readonly bool _isSmartCard;
    private bool _includesWorkspaceStart;
    private bool _emitted;

    private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

    private LoginTimeTracker(IMetricsSink metricsSink, bool isReconnect, bool isSmartCard)
    {
        _metricsSink = metricsSink;
        _isReconnect = isReconnect;
        _isSmartCard = isSmartCard;
    }

    public static LoginTimeTracker StartNew(IMetricsSink metricsSink, bool isReconnect = false, bool isSmartCard = false)
    {
        return new LoginTimeTracker(metricsSink, isReconnect, isSmartCard);
    }

    /// <summary>
    /// Marks this tracker as covering the start-button flow, switching emit to
    /// the <c>LoginWithStartTime</c> metric. Caller must invoke before
    /// <see cref="Stop"/>.
    /// </summary>
    public void SetIncludesWorkspaceStart() => _includesWorkspaceStart = true;

    /// <summary>
    /// Stops the login timer and emits the metric. Idempotent — only emits once.
    /// </summary>
    public void Stop()
    {
        // Only the first call records anything. Later calls return before the stopwatch is
        // touched.
        if (_emitted)
            return;
        _emitted = true;

        _stopwatch.Stop();

        // Example: a smart-card login that included a workspace start records
        // "LoginWithStartTimeSmartCard".
        string metricName = (_isSmartCard, _includesWorkspaceStart) switch
        {
            (true, true) => LoginWithStartTimeSmartCardMetric,
            (true, false) => LoginTimeSmartCardMetric,
            (false, true) => "LoginWithStartTime",
            (false, false) => "LoginTime",
        };

        _metricsSink.Record(
            "Session",
            metricName,
            _stopwatch.ElapsedMilliseconds,
            new Dictionary<string, string>
            {
                ["Reconnect"] = _isReconnect.ToString()
            });
    }

    internal const string LoginTimeSmartCardMetric = "LoginTimeSmartCard";
    internal const string LoginWithStartTimeSmartCardMetric = "LoginWithStartTimeSmartCard";
}
