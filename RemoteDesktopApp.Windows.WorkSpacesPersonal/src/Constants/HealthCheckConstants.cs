namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

/// <summary>
/// Health check timing.
/// </summary>
public static class HealthCheckConstants
{
    /// <summary>
    /// Time between background health check cycles.
    /// </summary>
    public static readonly TimeSpan PeriodicInterval = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Quiet time after the last network change before one cycle runs.
    /// </summary>
    public static readonly TimeSpan DebounceWindow = TimeSpan.FromSeconds(2);
}
