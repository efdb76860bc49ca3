using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>Points the program's endpoint lookups at the stand-in for any region.</summary>
internal sealed class StandInEndpoints(StandInServer standIn) : IEndpointBuilder
{
    public List<GenericEndpoint> BuildWsBrokerEndpoints(Region region) => StandInSignIn.Endpoints(standIn);
    public List<GenericEndpoint> BuildClientCustomizationEndpoints(Region region) => StandInSignIn.Endpoints(standIn);
    public List<GenericEndpoint> BuildDrpHealthCheckEndpoints(Region region) => StandInSignIn.Endpoints(standIn);
    public List<GenericEndpoint> BuildMetricsEndpoints(Region region) => StandInSignIn.Endpoints(standIn);
}
