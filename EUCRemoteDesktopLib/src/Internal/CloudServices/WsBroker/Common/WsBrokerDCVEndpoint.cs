/*
 * An endpoint given as transport, url and port strings; the port is text, not a number.
 */
namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerDCVEndpoint
    {
        public string transport { get; set; }
        public string url { get; set; }
        public string port { get; set; }
    }
}
