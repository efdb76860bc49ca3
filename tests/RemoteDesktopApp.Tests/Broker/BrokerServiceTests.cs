using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;

namespace RemoteDesktopApp.Tests.Broker;

/// <summary>
/// Broker jobs through the services ServiceFactory builds, as the program builds them, against the
/// stand-in's broker.
/// </summary>
[Collection(StandInCollection.Name)]
public class BrokerServiceTests
{
    internal const string RegCode = "SLtest+STANDIN1";
    private readonly StandInServer _standIn;
    private readonly ServiceFactory _factory = new();

    public BrokerServiceTests(StandInServer standIn) => _standIn = standIn;

    internal static T Req<T>(StandInServer standIn, T request) where T : RequestBase
    {
        request.ClientVersion = "1.0.0";
        request.ProxySettings = new ProxySettings { ProxyType = ProxyType.NoProxy };
        request.EndpointUrls = [new GenericEndpoint(standIn.BaseUrl, EndpointType.LEGACY_IPV4)];
        return request;
    }

    /// <summary>GetAuthInfo, the username/password page the method points at, then Authenticate.</summary>
    internal static async Task<(GetAuthInfoResult Info, AuthenticateResult Auth)> SignInAsync(
        StandInServer standIn, AuthenticationService auth, string user = "alice", string password = "Passw0rd!")
    {
        var info = await auth.GetAuthInfo(Req(standIn, new GetAuthInfoRequest { RegCode = RegCode, Platform = "Windows" }));
        Assert.True(info.Succeeded, info.ErrorMessage);
        var page = info.NextAuthenticationMethods.OfType<WarpDriveAuthenticationMethod>().Single().Url;

        // StandInUser takes the browser's place: it submits the credentials to the page's /login
        // form and returns the auth_code value.
        var code = await StandInUser.SubmitAsync(page, "/login", "auth_code", user, password, null);

        // The code goes back as the WarpDrive token, together with the session context GetAuthInfo
        // returned.
        var result = await auth.Authenticate(Req(standIn, new AuthenticateRequest
        {
            SessionContext = info.SessionContext,
            AuthenticationDetails = new WarpDriveAuthenticationDetails { Token = code },
        }));
        Assert.True(result.Succeeded, result.ErrorMessage);
        return (info, result);
    }

    private async Task<StreamableResource> DesktopAsync(SuccessfulAuthentication success, string resourceId)
    {
        // Expiry is sent as the expiration timestamp in text form; Single fails if the resource id
        // is missing or appears twice.
        var resources = await _factory.CreateResourceConfigService().GetResources(Req(_standIn, new GetResourcesRequest
        {
            SessionId = success.SessionContext.SessionId,
            AuthToken = success.Value,
            Expiry = $"{success.ExpirationTimestamp}",
            Username = "alice",
        }));
        Assert.True(resources.Succeeded, resources.ErrorMessage);
        return resources.Response.Single(r => r.ResourceId == resourceId);
    }

    [Fact]
    public async Task SignInWithPkceReturnsAnAuthToken()
    {
        var (info, auth) = await SignInAsync(_standIn, _factory.CreateAuthenticationService());

        Assert.Equal("standin-org", info.OrgName);
        Assert.False(string.IsNullOrEmpty(info.PkceCodeVerifier));
        Assert.False(string.IsNullOrEmpty(auth.SuccessDetails.Value));
        // The token's session context must keep the session id that GetAuthInfo started.
        Assert.Equal(info.SessionId, auth.SuccessDetails.SessionContext.SessionId);
    }

    [Fact]
    public async Task UnknownRegistrationCodeMapsToTheInvalidCodeError()
    {
        var info = await _factory.CreateAuthenticationService()
            .GetAuthInfo(Req(_standIn, new GetAuthInfoRequest { RegCode = "SLtest+NOSUCH", Platform = "Windows" }));

        // An unknown code must map to this specific error code, not just to a failed result.
        Assert.Equal(ErrorCode.AuthInfoRegCodeInvalid, info.ErrorCode);
    }

    [Fact]
    public async Task GetResourcesListsTheUsersDesktopsWithTheirStateAndActions()
    {
        // Reset so that changes made by other tests, such as the compute upgrade, don't alter the
        // desktop checked here.
        await _standIn.ResetAsync();
        var (_, auth) = await SignInAsync(_standIn, _factory.CreateAuthenticationService());

        var desktop = await DesktopAsync(auth.SuccessDetails, "ws-alice02");

        Assert.Equal(WorkspaceState.WORKSPACE_STATE_HEALTHY, desktop.WorkspaceState);
        Assert.Equal("Alice build box", desktop.ResourceName);
        Assert.Equal(Protocols.Highlander, desktop.Protocol);
    }

    [Fact]
    public async Task PrepareSessionRetriesOnPendingRetryAndReturnsTheRedirect()
    {
        await _standIn.ResetAsync();
        var (_, auth) = await SignInAsync(_standIn, _factory.CreateAuthenticationService());
        var success = auth.SuccessDetails;
        var retries = 0;

        var result = await _factory.CreateUserSessionService().PrepareSession(Req(_standIn, new AllocateResourceRequest
        {
            ResourceId = "ws-alice01",
            ResourceType = "WORKSPACE",
            Protocol = Protocols.Highlander,
            Timezone = "UTC",
            SessionId = success.SessionContext.SessionId,
            AuthToken = success.Value,
            Expiry = $"{success.ExpirationTimestamp}",
            DeviceUUID = "device-1",
            SessionContext = success.SessionContext,
            NotifyProgressStatus = n => retries = n,
        }));

        Assert.True(result.Succeeded, result.ErrorMessage);
        Assert.True(retries >= 1);
        var redirect = Assert.IsType<DcvAllocatedResourceResponse>(result.Response);
        Assert.False(string.IsNullOrEmpty(redirect.DcvSessionId));
        Assert.Contains(redirect.ExtendedDCVEndpoints, e => e.port == _standIn.TcpPort);
    }

    [Fact]
    public async Task HeartbeatInfoThenReportRenewsTheSessionToken()
    {
        var (_, auth) = await SignInAsync(_standIn, _factory.CreateAuthenticationService());
        var sessions = _factory.CreateUserSessionService();

        var info = await sessions.GetHeartbeatInfo(Req(_standIn, new GetHeartbeatInfoRequest { SessionContext = auth.SuccessDetails.SessionContext }));
        Assert.True(info.Succeeded, info.ErrorMessage);
        var report = await sessions.ReportHeartbeat(new ReportHeartbeatRequest
        {
            ClientVersion = "1.0.0",
            ProxySettings = new ProxySettings { ProxyType = ProxyType.NoProxy },
            EndpointUrls = [new GenericEndpoint(info.EndpointUri.ToString(), EndpointType.LEGACY_IPV4)],
            HeartbeatSessionId = info.HeartbeatSessionId,
            SessionToken = auth.SuccessDetails.Value,
        });

        Assert.True(report.Succeeded, report.ErrorMessage);
        Assert.Equal(2, info.IntervalInSeconds);
        Assert.False(string.IsNullOrEmpty(report.SsoAuthToken));
        // The renewed token must differ from the one sign-in gave.
        Assert.NotEqual(auth.SuccessDetails.Value, report.SsoAuthToken);
    }

    [Fact]
    public async Task SelfServiceActionRunsWhenAllowedAndIsRefusedOtherwise()
    {
        await _standIn.ResetAsync();
        var (_, auth) = await SignInAsync(_standIn, _factory.CreateAuthenticationService());
        var success = auth.SuccessDetails;
        var selfService = _factory.CreateWorkspaceSelfService();
        // Fills the resource and token fields of a self-service request, then lets Req add the
        // shared fields.
        T On<T>(string resourceId, T request) where T : WorkspaceSelfServiceRequest
        {
            request.ResourceId = resourceId;
            request.AuthToken = success.Value;
            request.Expiry = $"{success.ExpirationTimestamp}";
            request.SessionContext = success.SessionContext;
            return Req(_standIn, request);
        }

        var info = selfService.ExtractWorkspaceInfo(await DesktopAsync(success, "ws-alice01"));
        // Upgrades ws-alice01 to the first upgrade type that ExtractWorkspaceInfo offers for it.
        var upgrade = await selfService.UpgradeComputeType(On("ws-alice01", new WorkspaceChangeComputeTypeRequest { NewComputeType = info.NewComputeUpgradeTypes[0] }));
        var rebuild = await selfService.Rebuild(On("ws-alice02", new WorkspaceRebuildRequest()));

        Assert.True(upgrade.Succeeded, upgrade.ErrorMessage);
        Assert.Equal("PENDING", upgrade.ResultType);
        Assert.Equal("PERFORMANCE", (await DesktopAsync(success, "ws-alice01")).ResourceDetails.ComputeType);
        // Rebuild on ws-alice02 is expected to be refused, and the refusal surfaces as this error
        // code.
        Assert.Equal(ErrorCode.PerformResourceActionServerFailure, rebuild.ErrorCode);
    }
}
