using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

/// <summary>
/// Aggregated result of a single health check cycle.
/// </summary>
public sealed class HealthCheckCycleResult
{
    public required IndividualCheckResult TcpConnectivity { get; init; }
    public required IndividualCheckResult UdpConnectivity { get; init; }
    public required IndividualCheckResult BrokerPing { get; init; }
    public required IndividualCheckResult InternetConnectivity { get; init; }
    public required OsNetworkStatusResult OsNetworkStatus { get; init; }

    /// <summary>Sentinel -1 means no UDP pong was received.</summary>
    public int UdpRoundTripTimeMillis { get; init; }

    public required TriggerSource Trigger { get; init; }
    /// <summary>
    /// Defaults to the moment the object is built, in UTC, unless it is set explicitly.
    /// </summary>
    public DateTimeOffset CompletedAt { get; init; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// When true, the cycle ran without a valid registration code. Only OS network status is meaningful.
    /// The UI should show placeholder cards for the other checks instead of "Failed" banners.
    /// </summary>
    public bool IsMinimalMode { get; init; }
}
