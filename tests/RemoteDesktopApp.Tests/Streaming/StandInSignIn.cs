using System.Net.Http;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>
/// Signs alice of the stand-in's data file in through the broker (password page or SSO page, as
/// the program's sign-in does) and reads her desktops, so the streaming tests start where the
/// pre-session workflow ends.
/// </summary>
internal sealed record StandInSignIn(AuthenticateResult Authenticated, List<StreamableResource> Desktops)
{
    public const string RegistrationCode = "SLtest+STANDIN1";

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
            var method = info.NextAuthenticationMethods.OfType<SSOAuthenticationMethod>().Single();
            var code = await PostPageAsync(method.Url, "/sso", "SsoAuthCode", info.SessionId, method.State);
            details = new SSOAuthenticationDetails { Token = code, State = method.State, PkceCodeVerifier = info.PkceCodeVerifier };
        }
        else
        {
            var method = info.NextAuthenticationMethods.OfType<WarpDriveAuthenticationMethod>().Single();
            details = new WarpDriveAuthenticationDetails { Token = await PostPageAsync(method.Url, "/login", "auth_code", info.SessionId, null) };
        }

        var authenticated = await auth.Authenticate(new AuthenticateRequest
        {
            ClientVersion = "1.0.0", EndpointUrls = endpoints, AuthenticationDetails = details, SessionContext = info.SessionContext,
        });
        Assert.True(authenticated.Succeeded, authenticated.ErrorMessage);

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

    /// <summary>Submits the sign-in page as the user would and returns the code its redirect carries.</summary>
    private static async Task<string> PostPageAsync(string pageUrl, string path, string codeName, string sessionId, string? state)
    {
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var form = new Dictionary<string, string> { ["session"] = sessionId, ["username"] = "alice", ["password"] = "Passw0rd!" };
        if (state != null)
        {
            form["state"] = state;
        }
        var page = new Uri(pageUrl);
        var response = await http.PostAsync(new Uri(page, path), new FormUrlEncodedContent(form));
        var location = response.Headers.Location ?? throw new InvalidOperationException($"{path} did not redirect ({response.StatusCode})");
        var query = System.Web.HttpUtility.ParseQueryString(location.Query);
        return query[codeName] ?? throw new InvalidOperationException($"No {codeName} in {location}");
    }
}
