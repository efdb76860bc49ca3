using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.AllocateResource;

/// <summary>
/// A deserialization object for when making a AllocateResource WsBroker call and the response is 200 OK
/// </summary>
internal class WsBrokerAllocateResourceResponse : WsBrokerDoActionResponse<WsBrokerAllocateResourceResult>
{
    /// <summary>
    /// The session context returned here is kept separately from the allocation result payload.
    /// </summary>
    public BrokerAuthenticationContext? SessionContext { get; set; }
}
