/*
 * Probes one host over TCP. It resolves the name, tries each address with IPv6 first, and on the
 * first connection reads one reply and reports whether it contains "healthy". A single
 * cancellation token set to timeoutMillis covers the DNS lookup and every connect and read, so the
 * timeout is a budget for the whole call rather than a per-address limit. Failures end as false
 * with a debug log.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.CalmeNix;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal class TcpClientWorker : ITcpClientWorker
{
    private readonly ILogger _logger;
    private const string _healthyPingResponse = "healthy";

    public TcpClientWorker(ILogger logger)
    {
        _logger = logger;
    }

    public async Task<bool> CanConnectTcpAsync(string hostName, int port, int timeoutMillis)
    {
        try
        {
            using var cts = new CancellationTokenSource(timeoutMillis);

            // Resolve DNS for all addresses
            var addresses = await Dns.GetHostAddressesAsync(hostName, cts.Token).ConfigureAwait(false);

            if (addresses.Length == 0)
            {
                _logger.Debug("TCP health check: DNS resolution returned no addresses for {0}", hostName);
                return false;
            }

            // We want to check connecting to any address supplied as DNS can return a mix of Ipv4 and Ipv6
            // Order by prioritizing IPv6
            var prioritizedAddresses = addresses
                .OrderByDescending(a => a.AddressFamily == AddressFamily.InterNetworkV6)
                .ToArray();

            // OrderByDescending on a bool puts true first, so IPv6 is tried before IPv4; the sort
            // is stable, so DNS order is kept within each family.
            foreach (var address in prioritizedAddresses)
            {
                try
                {
                    using TcpClient tcpClient = new TcpClient(address.AddressFamily);
                    tcpClient.SendTimeout = timeoutMillis;
                    tcpClient.ReceiveTimeout = timeoutMillis;

                    await tcpClient.ConnectAsync(address, port, cts.Token).ConfigureAwait(false);

                    if (!tcpClient.Connected)
                        continue;

                    using NetworkStream networkStream = tcpClient.GetStream();
                    networkStream.ReadTimeout = timeoutMillis;
                    networkStream.WriteTimeout = timeoutMillis;

                    byte[] dataResponse = new byte[256];
                    // This is a single read of up to 256 bytes; if the server closes without
                    // sending, read is 0 and the empty string gives false.
                    int read = await networkStream.ReadAsync(dataResponse.AsMemory(), cts.Token).ConfigureAwait(false);
                    string response = Encoding.ASCII.GetString(dataResponse, 0, read);

                    // The first address that connects decides the result, and the other addresses
                    // are not tried even when this reply lacks "healthy".
                    return response.Contains(_healthyPingResponse);
                }
                catch (SocketException ex)
                {
                    // Only socket errors move on to the next address; a timeout cancellation or
                    // any other exception reaches the outer catch and ends the call.
                    _logger.Debug("TCP health check failed on {0} ({1}):{2} - {3}",
                        hostName, address.AddressFamily, port, ex.Message);
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.Debug("TCP health check failed for {0}:{1} - {2}", hostName, port, ex.Message);
            return false;
        }
    }
}
