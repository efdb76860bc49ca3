/*
 * Holds the heartbeat interval in seconds; the gateway rejects values of zero or less.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.Common;

internal class HeartbeatContext
{
    public int IntervalInSeconds { get; set; }
}
