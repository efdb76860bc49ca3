/*
 * The broker polling interval in whole seconds; an absent field leaves it at zero.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerPollingConfiguration
    {
        public int PollingIntervalSeconds { get; set; }
    }
}
