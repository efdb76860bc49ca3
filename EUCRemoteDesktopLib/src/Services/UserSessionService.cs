/*
 * Asynchronous session contract in which each call takes one request and returns a task of its
 * result. System.Threading is imported only for the CancellationToken of
 * LaunchUserSessionWaitForActiveSession.
 */
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using System.Threading;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services
{
    public interface UserSessionService
    {
        Task<AllocateResourceResult> PrepareSession(AllocateResourceRequest request);

        Task<LaunchUserSessionResult> LaunchUserSession(LaunchUserSessionRequest request);

        Task<DescribeUserSessionResult> DescribeUserSession(DescribeUserSessionRequest request);

        Task<GetSessionsResult> GetSessions(GetSessionsRequest request);

        Task<EndSessionResult> EndSession(EndSessionRequest request);

        /// <summary>
        /// Returns the same result type as LaunchUserSession. It is the one member here that takes
        /// a CancellationToken, which callers can pass to request cancellation of the returned
        /// task.
        /// </summary>
        Task<LaunchUserSessionResult> LaunchUserSessionWaitForActiveSession(LaunchUserSessionRequest launchRequest, CancellationToken ct);

        Task<GetHeartbeatInfoResult> GetHeartbeatInfo(GetHeartbeatInfoRequest request);

        Task<ReportHeartbeatResult> ReportHeartbeat(ReportHeartbeatRequest request);
    }
}
