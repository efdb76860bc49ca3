/*
 * Holds one check's outcome. The three factory methods produce it, and only Unhealthy sets the
 * error code and message.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

/// <summary>
/// Result of a single check within a health check cycle.
/// </summary>
public sealed class IndividualCheckResult
{
    public required CheckStatus Status { get; init; }
    /// <summary>
    /// Unhealthy and Unavailable both give false here, so callers that need to tell them apart must
    /// read Status.
    /// </summary>
    public bool IsHealthy => Status == CheckStatus.Healthy;
    public string? ErrorCode { get; init; }
    public string? ErrorMessage { get; init; }

    public static IndividualCheckResult Healthy() => new() { Status = CheckStatus.Healthy };

    public static IndividualCheckResult Unhealthy(string errorCode, string errorMessage) => new()
    {
        Status = CheckStatus.Unhealthy,
        ErrorCode = errorCode,
        ErrorMessage = errorMessage
    };

    public static IndividualCheckResult Unavailable() => new() { Status = CheckStatus.Unavailable };
}
