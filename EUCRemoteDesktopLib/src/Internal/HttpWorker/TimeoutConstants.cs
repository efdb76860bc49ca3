namespace EUCRemoteDesktopLib.Internal.HttpWorker;

/// <summary>
/// Request timeouts shared by the gateways.
/// </summary>
internal static class TimeoutConstants
{
    /// <summary>
    /// How long a broker call waits for its answer, in milliseconds.
    /// </summary>
    public const uint TimeoutRequestWaitTimeMs = 30000; // 30 seconds
}
