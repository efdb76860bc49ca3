namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Outcome of one reachability check; Reason is null when the indicator answered.
/// </summary>
public sealed class InternetReachabilityResult
{
    public bool IsReachable { get; init; }
    public string? Reason { get; init; }
    public string InternetIndicatorUrl { get; init; } = string.Empty;
}
