using System.Net;
using System.Net.Sockets;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;

namespace RemoteDesktopApp.Tests.Broker;

/// <summary>
/// The HTTP worker's failure paths, through the broker ping as HealthCheckService runs it.
/// </summary>
[Collection(StandInCollection.Name)]
public class HttpFallbackTests
{
    private readonly StandInServer _standIn;
    private readonly HealthCheckService _healthCheck = new ServiceFactory().CreateHealthCheckService();

    public HttpFallbackTests(StandInServer standIn) => _standIn = standIn;

    /// <summary>
    /// Builds a ping request with no proxy, one IPv4 endpoint per url in the order given, and the
    /// given timeout in milliseconds.
    /// </summary>
    private static HealthCheckBrokerPingRequest Ping(uint timeoutMillis, params string[] urls) => new()
    {
        ClientVersion = "1.0.0",
        ProxySettings = new ProxySettings { ProxyType = ProxyType.NoProxy },
        EndpointUrls = urls.Select(u => new GenericEndpoint(u, EndpointType.LEGACY_IPV4)).ToList(),
        TimeoutMillis = timeoutMillis,
    };

    [Fact]
    public async Task DeadFirstEndpointFallsBackToTheSecond()
    {
        // Nothing listens there: bound and released at once.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        // Port 0 lets the OS choose a free port, which is read before Stop, leaving an address
        // that refuses connections.
        var dead = $"http://127.0.0.1:{((IPEndPoint)closed.LocalEndpoint).Port}";
        closed.Stop();

        var result = await _healthCheck.PingBroker(Ping(5000, dead, _standIn.BaseUrl));

        Assert.True(result.Succeeded, result.ErrorMessage);
        Assert.True(result.IsHealthy);
    }

    [Fact]
    public async Task RequestPastItsTimeoutMapsToTheTimeoutError()
    {
        // Accepts the connection and never answers.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var port = ((IPEndPoint)silent.LocalEndpoint).Port;

            // A 300 ms timeout keeps the wait short.
            var result = await _healthCheck.PingBroker(Ping(300, $"http://127.0.0.1:{port}"));

            Assert.Equal(ErrorCode.HttpClientTimeoutError, result.ErrorCode);
        }
        finally
        {
            silent.Stop();
        }
    }

    [Fact]
    public async Task RetryingWorkerSendsAgainAfterAServerError()
    {
        // The portal's workers are made with retries on.
        await _standIn.FailAsync("/ctrl/userpools/get-userpool-client", 503);

        var client = await new ServiceFactory().CreateResourceConfigService()
            .GetUserPoolClient(BrokerServiceTests.Req(_standIn, new GetUserPoolClientRequest { Ref = "standin-ref" }));

        Assert.True(client.Succeeded, client.ErrorMessage);
        Assert.Equal("us-west-2_StandIn01", client.UserPoolId);
    }
}
