/*
 * Four asynchronous checks, each with its own request type, all returning the same
 * HealthCheckResult so callers can handle every outcome one way.
 * IServiceFactory.CreateHealthCheckService supplies instances.
 */
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services
{
    public interface HealthCheckService
    {
        Task<HealthCheckResult> PingBroker(HealthCheckBrokerPingRequest request);
        Task<HealthCheckResult> CheckInternetConnectivity(HealthCheckInternetRequest request);
        Task<HealthCheckResult> CheckTcpConnectivity(HealthCheckTcpRequest request);
        Task<HealthCheckResult> CheckUdpConnectivity(HealthCheckUdpRequest request);
    }
}
