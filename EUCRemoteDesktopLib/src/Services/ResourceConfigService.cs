/*
 * Asynchronous contract of eight calls, each taking one request object and returning a task of its
 * matching result. IServiceFactory.CreateResourceConfigService builds instances with an optional
 * logger.
 */
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services
{
    public interface ResourceConfigService
    {
        Task<GetResourcesResult> GetResources(GetResourcesRequest request);

        Task<GetCatalogResult> GetCatalog(GetCatalogRequest request);

        Task<GetPhotonStackResult> GetPhotonStack(GetStackRequest request);

        Task<GetUserLogonCertificateResult> GetCertificate(GetCertificateRequest request);

        /// <summary>
        /// This and SetPersistedRegionalSettings return types named Response, while the other six
        /// members return Result types.
        /// </summary>
        Task<GetStorageConnectorsResponse> GetStorageConnectors(GetStorageConnectorsRequest request);

        Task<RegionalSettingsResponse> SetPersistedRegionalSettings(RegionalSettingsRequest request);

        Task<GetUserPoolClientResult> GetUserPoolClient(GetUserPoolClientRequest request);

        Task<GetUserPoolAssignmentsResult> GetUserPoolAssignments(GetUserPoolAssignmentsRequest request);
    }
}
