// Stand-in for the service's TCP and UDP health endpoints the client's health check probes: a TCP
// listener that sends "healthy" to each connection and holds it until the client closes it (the
// broker's allocation also puts the stream there), and a UDP responder that answers "ping" with
// "healthy". Both bind to 127.0.0.1 on the ports given (--tcp-port, --udp-port; 0 picks a free one).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ServiceStandIn;

internal sealed class HealthListeners : IDisposable
{
    private static readonly byte[] Healthy = Encoding.ASCII.GetBytes("healthy");
    private readonly TcpListener _tcp;
    private readonly UdpClient _udp;
    private readonly CancellationTokenSource _stop = new();

    public int TcpPort { get; }
    public int UdpPort { get; }

    public HealthListeners(int tcpPort, int udpPort)
    {
        _tcp = new TcpListener(IPAddress.Loopback, tcpPort);
        _tcp.Start();
        TcpPort = ((IPEndPoint)_tcp.LocalEndpoint).Port;
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
        UdpPort = ((IPEndPoint)_udp.Client.LocalEndPoint!).Port;
        _ = Task.Run(AcceptLoop);
        _ = Task.Run(ReceiveLoop);
    }

    private async Task AcceptLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                var client = await _tcp.AcceptTcpClientAsync(_stop.Token);
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        try
                        {
                            var stream = client.GetStream();
                            await stream.WriteAsync(Healthy, _stop.Token);
                            // Keeps the connection open until the client closes it (a health
                            // probe after reading the answer, a stream when its session ends).
                            var buffer = new byte[1024];
                            while (await stream.ReadAsync(buffer, _stop.Token) > 0)
                            {
                            }
                        }
                        catch (Exception e) when (e is IOException or SocketException or OperationCanceledException)
                        {
                        }
                    }
                });
            }
            catch (Exception e) when (e is SocketException or OperationCanceledException or ObjectDisposedException)
            {
                if (_stop.IsCancellationRequested) return;
            }
        }
    }

    private async Task ReceiveLoop()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                var datagram = await _udp.ReceiveAsync(_stop.Token);
                if (Encoding.UTF8.GetString(datagram.Buffer).Contains("ping"))
                {
                    await _udp.SendAsync(Healthy, datagram.RemoteEndPoint, _stop.Token);
                }
            }
            catch (Exception e) when (e is SocketException or OperationCanceledException or ObjectDisposedException)
            {
                if (_stop.IsCancellationRequested) return;
            }
        }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _tcp.Stop();
        _udp.Dispose();
    }
}
