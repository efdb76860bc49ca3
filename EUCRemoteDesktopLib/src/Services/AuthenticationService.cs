/*
 * Asynchronous contract: each call takes one request object and returns a task of its matching
 * result. IServiceFactory.CreateAuthenticationService supplies instances.
 */
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services
{
    public interface AuthenticationService
    {
        Task<GetAuthInfoResult> GetAuthInfo(GetAuthInfoRequest request);

        Task<AuthenticateResult> Authenticate(AuthenticateRequest request);
    }
}
