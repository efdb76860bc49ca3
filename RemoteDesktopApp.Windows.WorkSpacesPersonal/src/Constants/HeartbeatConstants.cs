/*
 * Heartbeat settings: 5 retry attempts, a first retry delay of 1000 ms, and a default interval of
 * 300000 ms (five minutes).
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

public static class HeartbeatConstants
{
    public const int MaxRetryAttempts = 5;
    public const int InitialRetryDelayMs = 1000;
    public const long DefaultHeartbeatIntervalMs = 300000;
}
