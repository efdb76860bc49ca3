/*
 * Checks whether a UDP service on a host answers a ping. The host is resolved, and then each
 * address, IPv6 first, gets a connected UdpClient that sends "ping" and reads one datagram. One
 * cancellation source holding the whole timeout bounds DNS and all attempts together. Failures are
 * logged at debug level and returned as false, never thrown.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Amazon.CalmeNix;

namespace EUCRemoteDesktopLib.Internal.CloudServices.HealthCheck;

internal class UdpClientWorker : IUdpClientWorker
{
    private static readonly byte[] PingPayload = Encoding.UTF8.GetBytes("ping");
    private const string HealthyPingResponse = "healthy";
    private readonly ILogger _logger;

    public UdpClientWorker(ILogger logger)
    {
        _logger = logger;
    }

    public async Task<bool> CanConnectUdpAsync(string hostName, int port, int timeoutMillis)
    {
        try
        {
            // The timeout is a shared budget: with 2000 ms, if DNS takes 300 ms and the first
            // address fails after 1500 ms, the next address has about 200 ms left.
            using var cts = new CancellationTokenSource(timeoutMillis);

            IPAddress[] addresses = await Dns.GetHostAddressesAsync(hostName, cts.Token).ConfigureAwait(false);
            if (addresses.Length == 0)
            {
                _logger.Debug("UDP health check: DNS resolution returned no addresses for {0}", hostName);
                return false;
            }

            // Sort addresses so we attempt a connection with appropriate IP version first
            var sortedAddresses = addresses.OrderByDescending(a => a.AddressFamily == AddressFamily.InterNetworkV6).ToArray();

            foreach (var address in sortedAddresses)
            {
                try
                {
                    using var udpClient = new UdpClient(address.AddressFamily);
                    udpClient.Client.SendTimeout = timeoutMillis;
                    udpClient.Client.ReceiveTimeout = timeoutMillis;
                    udpClient.Connect(address, port);

                    await udpClient.SendAsync(PingPayload, cts.Token).ConfigureAwait(false);

                    var receiveResult = await udpClient.ReceiveAsync(cts.Token).ConfigureAwait(false);
                    var responsePayload = Encoding.UTF8.GetString(receiveResult.Buffer);

                    // The first address that replies decides the result: true when the reply text
                    // contains "healthy", otherwise false, with no further addresses tried.
                    return responsePayload.Contains(HealthyPingResponse);
                }
                catch (SocketException ex)
                {
                    // UDP is stateless — results are best-effort, so we don't throw here
                    // because a negative health check is sufficient to try another endpoint
                    _logger.Debug("UDP health check failed on {0} ({1}):{2} - {3}", hostName, address.AddressFamily, port, ex.Message);
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            // Cancellation at the timeout lands here rather than in the per-address catch, so it
            // stops every remaining attempt.
            _logger.Debug("UDP health check failed for {0}:{1} - {2}", hostName, port, ex.Message);
            return false;
        }
    }
}
