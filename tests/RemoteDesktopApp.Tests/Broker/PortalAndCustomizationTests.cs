/*
 * Runs the customization service and the portal resource and session services that ServiceFactory
 * builds against the StandInServer fixture, which every class in the StandIn collection shares.
 * Each request goes through the statically imported Req helper together with the fixture. The
 * portal test signs in first and uses the returned id token to fetch the user pool assignments. It
 * then reuses the cookies and the CSRF token from that response on every later portal call, so
 * those calls only work after that step.
 */
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Photon;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using static RemoteDesktopApp.Tests.Broker.BrokerServiceTests;

namespace RemoteDesktopApp.Tests.Broker;

/// <summary>
/// Portal and client-customization jobs through the services ServiceFactory builds, against the
/// stand-in's portal and customization endpoints.
/// </summary>
[Collection(StandInCollection.Name)]
public class PortalAndCustomizationTests
{
    /// <summary>
    /// Injected collection fixture: one server process serves every test in the collection, so its
    /// received-data lists also hold other tests' traffic.
    /// </summary>
    private readonly StandInServer _standIn;
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own factory.
    /// </summary>
    private readonly ServiceFactory _factory = new();

    public PortalAndCustomizationTests(StandInServer standIn) => _standIn = standIn;

    [Fact]
    public async Task ClientCustomizationReturnsTheOrganizationsSettings()
    {
        // The org name goes into the request; the endpoint set on the next line is the base URL
        // that the service appends that name to.
        var request = Req(_standIn, new GetClientCustomizationRequest { OrgName = "standin-org", ClientPlatform = "Windows" });
        // The service's endpoints end at the route the org name is appended to.
        request.EndpointUrls = [new GenericEndpoint(_standIn.BaseUrl + "/ClientCustomizations/ByOrgName/", EndpointType.LEGACY_IPV4)];

        var result = await _factory.CreateCustomizationService().GetClientCustomization(request);

        Assert.True(result.Succeeded, result.ErrorMessage);
        // The null-conditional chain makes missing branding show up as a failed equality against
        // null instead of a NullReferenceException.
        Assert.Equal("help@standin.test", result.Branding?.DeviceTypeWindows?.SupportEmail);
    }

    [Fact]
    public async Task PortalResourcesAndSessionsFollowTheUserPoolSignIn()
    {
        // Only the authentication result is kept; its SuccessDetails.Value is the id token that
        // the assignments call needs.
        var (_, auth) = await SignInAsync(_standIn, _factory.CreateAuthenticationService());
        var resources = _factory.CreateResourceConfigService();
        var sessions = _factory.CreateUserSessionService();

        // Fetched before any cookies exist and checked only at the end with the other results.
        var client = await resources.GetUserPoolClient(Req(_standIn, new GetUserPoolClientRequest { Ref = "standin-ref" }));
        var assignments = await resources.GetUserPoolAssignments(Req(_standIn, new GetUserPoolAssignmentsRequest { IdToken = auth.SuccessDetails.Value }));
        // Checked here rather than at the end, because every later portal call depends on this
        // response's cookies.
        Assert.True(assignments.Succeeded, assignments.ErrorMessage);
        // Single throws if the csrf-token cookie is missing or appears twice, so the test stops
        // here instead of sending portal calls without the token.
        var csrf = new CSRFToken { TokenName = "x-csrf-token", TokenValue = assignments.Cookies.Single(c => c.Name == "csrf-token").Value };
        // Attaches the same cookies and CSRF token to any PhotonRequestBase request. Being
        // generic, it hands back the concrete request type that each service method expects.
        T Portal<T>(T request) where T : PhotonRequestBase
        {
            request.Cookies = assignments.Cookies;
            request.CSRFToken = csrf;
            return Req(_standIn, request);
        }

        var catalog = await resources.GetCatalog(Portal(new GetCatalogRequest()));
        var stack = await resources.GetPhotonStack(Portal(new GetStackRequest()));
        var certificate = await resources.GetCertificate(Portal(new GetCertificateRequest
        {
            Payload = new GetCertificateRequestPayload
            {
                ResourceArn = "arn:standin:directory/d-standin01",
                EncryptionContext = new OutboundEncryptionContext(),
            },
        }));
        var connectors = await resources.GetStorageConnectors(Portal(new GetStorageConnectorsRequest()));
        // Persists TimeZone=UTC before the launch; the launch assertion expects the launched
        // session to echo this value.
        var regional = await resources.SetPersistedRegionalSettings(Portal(new RegionalSettingsRequest
        {
            Payload = new RegionalSettingsRequestPayload { RegionalSettings = [new() { RegionalSettingName = "TimeZone", RegionalSettingValue = "UTC" }] },
        }));
        // Launches, then polls DescribeUserSession until the session is active.
        var launch = await sessions.LaunchUserSessionWaitForActiveSession(
            Portal(new LaunchUserSessionRequest { IsFleet = true, FleetName = "fleet-apps" }), CancellationToken.None);
        // Listed after the launch, so the single-session assertion counts the session just
        // started.
        var list = await sessions.GetSessions(Portal(new GetSessionsRequest()));
        var end = await sessions.EndSession(Portal(new EndSessionRequest()));

        Assert.Equal("us-west-2_StandIn01", client.UserPoolId);
        Assert.Equal("standin-stack", Assert.Single(assignments.Assignments).Name);
        Assert.Contains(catalog.Response, f => f.FleetName == "fleet-apps" && f.Applications!.Any(a => a.Name == "editor"));
        Assert.EndsWith("stack/standin-stack", stack.Response.Arn);
        Assert.EndsWith("certificate/alice", certificate.CertificateInfo.CertificateArn);
        Assert.Equal(2, connectors.StorageConnectors.Count);
        // Index 1 depends on the order in which the fixture returns the connectors; the count
        // check above guarantees that index exists.
        var oneDrive = connectors.StorageConnectors[1];
        // Comparing a tuple checks type and status in one assertion and reports both if either
        // differs.
        Assert.Equal((StorageConnectorType.ONE_DRIVE, AssociationStatus.NOT_LINKED), (oneDrive.StorageConnectorType, oneDrive.AssociationStatus));
        Assert.Equal("standin.test", Assert.Single(oneDrive.Domains).Name);
        Assert.True(regional.Succeeded, regional.ErrorMessage);
        Assert.True(launch.Succeeded, launch.ErrorMessage);
        Assert.Equal("UTC", launch.Response.RegionalSettings!.Single().RegionalSettingValue);
        Assert.Equal("ACTIVE", launch.Response.InstanceStatus);
        Assert.False(string.IsNullOrEmpty(launch.Response.ConnectionInformation?.DcvConnectionAuthToken));
        Assert.Single(list.Response);
        Assert.True(end.Succeeded, end.ErrorMessage);
    }
}
