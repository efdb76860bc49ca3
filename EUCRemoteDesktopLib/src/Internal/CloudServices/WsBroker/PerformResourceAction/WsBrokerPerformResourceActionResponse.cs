/*
 * The perform-resource-action reply is read through the non-generic result, so only ResultType is
 * kept.
 */
#nullable enable
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.PerformResourceAction
{
    internal class WsBrokerPerformResourceActionResponse : WsBrokerResponse
    {
        public WsBrokerDoActionResult ActionResult { get; set; }
    }
}
