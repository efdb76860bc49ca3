using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;

/// <summary>
/// Published when a health check cycle completes.
/// </summary>
public sealed class HealthCheckCompletedMessage
{
    public HealthCheckCycleResult Result { get; }
    public HealthCheckCompletedMessage(HealthCheckCycleResult result) => Result = result;
}

/// <summary>
/// Published when a health check cycle starts. Carries the trigger source and
/// whether the cycle will run in minimal mode (no valid registration code).
/// </summary>
public sealed class HealthCheckStartedMessage
{
    public TriggerSource Trigger { get; }
    public bool IsMinimalMode { get; }
    public string? RegionName { get; }
    public HealthCheckStartedMessage(TriggerSource trigger, bool isMinimalMode = false, string? regionName = null)
    {
        Trigger = trigger;
        IsMinimalMode = isMinimalMode;
        RegionName = regionName;
    }
}

/// <summary>
/// Published after each individual check completes, allowing the UI to update progressively.
/// </summary>
public sealed class HealthCheckProgressMessage
{
    public HealthCheckName CheckName { get; }
    public IndividualCheckResult Result { get; }

    /// <summary>
    /// The sentinel value -1 means no pong was received.
    /// </summary>
    public int? RoundTripTimeMillis { get; }

    public string? RegionName { get; }

    public HealthCheckProgressMessage(HealthCheckName checkName, IndividualCheckResult result, int? roundTripTimeMillis = null, string? regionName = null)
    {
        CheckName = checkName;
        Result = result;
        RoundTripTimeMillis = roundTripTimeMillis;
        RegionName = regionName;
    }
}

/// <summary>
/// Published by UI triggers to request a health check cycle.
/// The orchestrator subscribes and determines whether to run immediately or debounce.
/// </summary>
public sealed class HealthCheckRequestMessage
{
}
