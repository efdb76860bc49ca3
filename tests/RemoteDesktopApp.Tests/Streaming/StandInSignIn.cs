using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>
/// Signs alice of the stand-in's data file in through the broker (password page or SSO page, as
/// the program's sign-in does) and reads her desktops, so the streaming tests start where the
/// pre-session workflow ends.
/// </summary>
internal sealed record StandInSignIn(AuthenticateResult Authenticated, List<StreamableResource> Desktops)
{
    public const string RegistrationCode = "SLtest+STANDIN1";

    /// <summary>
    /// Single throws when the id is missing or listed twice.
    /// </summary>
    public StreamableResource Desktop(string resourceId) => Desktops.Single(d => d.ResourceId == resourceId);

    public static async Task<StandInSignIn> SignInAsync(StandInServer standIn, bool sso = false)
    {
        var factory = new ServiceFactory();
        var endpoints = Endpoints(standIn);
        var auth = factory.CreateAuthenticationService();
        var info = await auth.GetAuthInfo(new GetAuthInfoRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = endpoints, RegCode = RegistrationCode,
            RegType = RegistrationType.RegistrationCode,
        });
        Assert.True(info.Succeeded, info.ErrorMessage);

        BaseAuthenticationDetails details;
        if (sso)
        {
            // The SSO page returns its code in SsoAuthCode. The state and PKCE verifier from
            // GetAuthInfo must go with it to Authenticate.
            var method = info.NextAuthenticationMethods.OfType<SSOAuthenticationMethod>().Single();
            var code = await StandInUser.SubmitAsync(method.Url, "/sso", "SsoAuthCode", "alice", "Passw0rd!", method.State);
            details = new SSOAuthenticationDetails { Token = code, State = method.State, PkceCodeVerifier = info.PkceCodeVerifier };
        }
        else
        {
            var method = info.NextAuthenticationMethods.OfType<WarpDriveAuthenticationMethod>().Single();
            // The password page returns its code in auth_code and needs no state.
            details = new WarpDriveAuthenticationDetails { Token = await StandInUser.SubmitAsync(method.Url, "/login", "auth_code", "alice", "Passw0rd!", null) };
        }

        var authenticated = await auth.Authenticate(new AuthenticateRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = endpoints, AuthenticationDetails = details, SessionContext = info.SessionContext,
        });
        Assert.True(authenticated.Succeeded, authenticated.ErrorMessage);

        // Resources are read with the session id and token from Authenticate.
        var resources = await factory.CreateResourceConfigService().GetResources(new GetResourcesRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = endpoints,
            SessionId = authenticated.SuccessDetails.SessionContext.SessionId,
            AuthToken = authenticated.SuccessDetails.Value,
        });
        Assert.True(resources.Succeeded, resources.ErrorMessage);
        return new StandInSignIn(authenticated, resources.Response);
    }

    public static List<GenericEndpoint> Endpoints(StandInServer standIn) =>
        [new GenericEndpoint(standIn.BaseUrl + "/", EndpointType.LEGACY_IPV4)];
}
