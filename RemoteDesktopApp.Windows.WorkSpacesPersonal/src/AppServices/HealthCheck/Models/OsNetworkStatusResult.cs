namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

/// <summary>
/// Result of querying the OS network connectivity level.
/// </summary>
public sealed class OsNetworkStatusResult
{
    public required NetworkConnectivityLevel Level { get; init; }
    /// <summary>
    /// Set apart from Level, so a failed OS query can still carry a Level, such as None.
    /// </summary>
    public bool IsFailed { get; init; }
    public string? ErrorMessage { get; init; }
}
