using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;

namespace RemoteDesktopApp.Tests.Broker;

[Collection(StandInCollection.Name)]
public class HealthCheckServiceTests
{
    private readonly StandInServer _standIn;

    public HealthCheckServiceTests(StandInServer standIn) => _standIn = standIn;

    [Fact]
    public async Task BrokerInternetTcpAndUdpChecksReachTheStandIn()
    {
        var healthCheck = new ServiceFactory().CreateHealthCheckService();
        var noProxy = new ProxySettings { ProxyType = ProxyType.NoProxy };
        var endpoints = new List<GenericEndpoint> { new(_standIn.BaseUrl, EndpointType.LEGACY_IPV4) };

        var ping = await healthCheck.PingBroker(new HealthCheckBrokerPingRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = endpoints, ProxySettings = noProxy,
        });
        var internet = await healthCheck.CheckInternetConnectivity(new HealthCheckInternetRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = endpoints, ProxySettings = noProxy,
            InternetIndicatorUrl = _standIn.BaseUrl + "/",
        });
        var tcp = await healthCheck.CheckTcpConnectivity(new HealthCheckTcpRequest { Endpoints = endpoints, Port = _standIn.TcpPort });
        var udp = await healthCheck.CheckUdpConnectivity(new HealthCheckUdpRequest { Endpoints = endpoints, Port = _standIn.UdpPort });

        // A call that completes but reports unhealthy fails the test as well.
        Assert.All(new[] { ping, internet, tcp, udp }, r => Assert.True(r.Succeeded && r.IsHealthy, r.ErrorMessage));
    }
}
