using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface IEndpointBuilder
    {
        /// <summary>
        /// All builders take a Region and return a list of endpoints.
        /// </summary>
        List<GenericEndpoint> BuildWsBrokerEndpoints(Region region);

        List<GenericEndpoint> BuildClientCustomizationEndpoints(Region region);

        /// <summary>
        /// Builds the DRP health check reachability endpoints for the given region.
        /// </summary>
        List<GenericEndpoint> BuildDrpHealthCheckEndpoints(Region region);

        /// <summary>
        /// Builds the metrics service endpoints for a region.
        /// </summary>
        List<GenericEndpoint> BuildMetricsEndpoints(Region region);
    }
}
