/*
 * Declares the asynchronous portal calls, each taking one request model and returning one result
 * model, next to a table of relative route strings. Eleven of the routes begin with /api, the two
 * user pool routes begin with /ctrl, and the expire route has neither prefix.
 */
using EUCRemoteDesktopLib.Models.Photon;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;

namespace EUCRemoteDesktopLib.Internal.Gateways.PhotonPortal
{
    /// <summary>
    /// Every member returns a Task, so callers await each result. The interface itself sets no
    /// timeout, retry or endpoint choice.
    /// </summary>
    internal interface IPhotonPortalGateway
    {
        Task<PingResponse> Ping(PingRequest request);
        Task<List<CatalogModel>> GetCatalog(GetCatalogRequest request);
        Task<PhotonStack> GetStack(GetStackRequest request);
        Task<UserSessionModel> LaunchUserSession(LaunchUserSessionRequest request);
        Task<UserSessionModel> DescribeUserSession(DescribeUserSessionRequest request);
        Task<GetSessionsModel> GetSessions(GetSessionsRequest request);
        Task<EndSessionModel> EndSession(EndSessionRequest request);
        Task<GetUserLogonCertificateResult> GetCertificate(GetCertificateRequest request);
        Task<GetStorageConnectorsResponse> GetStorageConnectors(GetStorageConnectorsRequest request);
        Task<RegionalSettingsResponse> SetPersistedRegionalSettings(RegionalSettingsRequest request);
        Task<GetUserPoolClientResult> GetUserPoolClient(GetUserPoolClientRequest request);
        Task<GetUserPoolAssignmentsResult> GetUserPoolAssignments(GetUserPoolAssignmentsRequest request);
    }

    internal static class PhotonPortalApiRoutes
    {
        public const string SpingRoute = "/api/sping";
        public const string CatalogRoute = "/api/catalog";
        public const string SessionRoute = "/api/session";
        public const string StackRoute = "/api/stack";
        /// <summary>
        /// The theme, feedback and storage routes repeat the stack or session route as their
        /// prefix, but each is its own literal. Changing StackRoute or SessionRoute does not update
        /// them.
        /// </summary>
        public const string ThemeRoute = "/api/stack/theme";
        public const string FeedBackUrlRoute = "/api/session/feedbackUrl";
        public const string StorageConnectorsRoute = "/api/session/storageConnectors";
        public const string RegionalSettingsRoute = "/api/enduser/regionalSettings";
        /// <summary>
        /// This is a format pattern, not a usable path. For example,
        /// string.Format(FleetSessionEndpoint, "f1") yields /api/fleet/f1/session, and sending it
        /// unformatted would keep the literal {0}.
        /// </summary>
        public const string FleetSessionEndpoint = "/api/fleet/{0}/session";
        public const string IbSessionEndpoint = "/api/ib/session";
        public const string CertificateEndpoint = "/api/certificate";
        public const string StaticExpireRoute = "/expire";
        public const string GetUserPoolClientRoute = "/ctrl/userpools/get-userpool-client";
        public const string GetUserPoolAssignmentsRoute = "/ctrl/userpools/get-assignments-for-user";
    }
}
