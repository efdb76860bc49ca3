/*
 * Runs the pre-session workflow end to end through PreSession against a server shared by the
 * ProgramContainerCollection, then checks the final state, the user routes, the WorkflowContext
 * values, the posted metrics and the saved registration. Full-workflow tests call ResetAsync
 * first. The tests that drive only GetAuthInfoStep or CheckSavedRegistrationStep build a bare
 * WorkflowContext, set RegistrationCode, and read back the Failed or Succeeded trigger and the
 * LastError and WorkflowError keys. The device-certificate test adds a certificate to
 * CurrentUser\My and always removes it, so a later run that expects no trusted certificate doesn't
 * find one.
 */
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.ClientExperience;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using System.Net.Http.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Responses;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WorkflowEngine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows.Steps;

namespace RemoteDesktopApp.Tests.Workflow;

/// <summary>
/// The pre-session workflow from the registration code to allocation against the stand-in
/// (SLtest+STANDIN1: SSO then password; SLtest+STANDIN2: device certificate, then password).
/// </summary>
[Collection(ProgramContainerCollection.Name)]
public class PreSessionWorkflowTests
{
    private readonly StandInServer _standIn;

    public PreSessionWorkflowTests(StandInServer standIn) => _standIn = standIn;

    [Fact]
    public async Task DeviceCertificateThenPasswordSignInIsSavedAndReachesAllocation()
    {
        // Reset first so the run starts from the server's initial state, and the requests read
        // back through ReceivedAsync come from this run.
        await _standIn.ResetAsync();
        using var session = new PreSession(_standIn, "carol", "C4rolPass");
        // Installed before RunAsync, so the device sign-in step can find the certificate when
        // SLtest+STANDIN2 asks for it. Disposing it at the end of the test does not take it out of
        // the store; RemoveFromStore does that.
        using var certificate = await InstallDeviceCertificateAsync();
        try
        {
            var execution = await session.RunAsync("SLtest+STANDIN2");

            Assert.Equal(PreSessionStates.Completed, execution.CurrentState);
            Assert.Equal(["ShowWebViewAuth", "ShowConnectionProgress"], session.User.Routes);
            Assert.True(execution.Context.Get<AllocateResourceResult>("AllocateResourceResult").Succeeded);
            // ws-carol01 is AVAILABLE at the broker: a healthy desktop is no status error.
            session.Program.Get<IMetricsSink>().Flush();
            // Each received Metrics body carries MetricReport as a JSON string, not as nested
            // JSON, so it is parsed a second time and every report's array is flattened into one
            // sequence of points.
            var points = (await _standIn.ReceivedAsync("Metrics")).SelectMany(r => JsonNode.Parse(r!["MetricReport"]!.GetValue<string>())!.AsArray());
            // Single fails unless exactly one WorkSpacesStatus point was posted. Its
            // WorkSpacesStatusError is compared as the string "0".
            Assert.Equal("0", (string?)points.Single(p => (string?)p!["op"] == "WorkSpacesStatus")!["metrics"]!["WorkSpacesStatusError"]);
            var saved = await session.Program.Get<IRegistrationStore>().GetByCodeAsync("SLtest+STANDIN2");
            Assert.Equal(("standin-device-org", "SLtest"), (saved!.OrgName, saved.RegionKey));
            // The organisation's FORCE_CLASSIC: the classic experience, with no link to switch.
            var experience = session.Program.Get<IClientExperienceCoordinator>().Resolve("SLtest+STANDIN2");
            Assert.Equal((Experiences.CLASSIC, false), (experience.Experience, experience.ShowExperienceLink));
        }
        finally
        {
            // Runs even when an assertion fails, so the certificate never stays in CurrentUser\My.
            RemoveFromStore(certificate);
        }
    }

    [Fact]
    public async Task SsoSignInCallbackThroughThePipeAuthenticates()
    {
        await _standIn.ResetAsync();
        using var session = new PreSession(_standIn, "alice", "Passw0rd!");

        var execution = await session.RunAsync("SLtest+STANDIN1");

        Assert.Equal(PreSessionStates.Completed, execution.CurrentState);
        Assert.True(execution.Context.Get<bool>("IsSsoSession"));
        Assert.True(session.User.CallbackAnswered);
        // alice's first desktop is stopped: allocation is told to retry while it starts.
        var results = (await _standIn.ReceivedAsync("Actions")).Select(a => a!["Result"]!.GetValue<string>()).Distinct();
        Assert.Equal(["PENDING_RETRY", "SUCCESS_REDIRECT"], results);
        Assert.Equal("https://logo.standin.test/logo.png", execution.Context.GetBrandingLogoUrl());
    }

    [Fact]
    public async Task DeviceSignInWithoutATrustedCertificateEndsNotAuthorized()
    {
        await _standIn.ResetAsync();
        using var session = new PreSession(_standIn, "carol", "C4rolPass");

        var execution = await session.RunAsync("SLtest+STANDIN2");

        Assert.Equal(PreSessionStates.Error, execution.CurrentState);
        var error = execution.Context.Get<WorkflowError>("WorkflowError");
        Assert.Equal(WorkflowErrorCategory.AuthorizationFailed, error.Category);
        Assert.Equal(session.Localization.GetString("DEVICE_AUTH_NOT_AUTHORIZED"), error.Message);
    }

    [Fact]
    public Task RefusedAuthenticateEndsInTheErrorStateWithItsRecovery() =>
        AssertEndsInErrorAsync("alice", "Passw0rd!", "not-a-code", ErrorCode.AuthUserAuthFailure);

    [Fact]
    public Task EmptyResourceListEndsInTheErrorStateWithItsRecovery() =>
        AssertEndsInErrorAsync("bob", "B0bPassword", null, ErrorCode.GetResourceNoResourceFound);

    /// <summary>Signs in on SLtest+STANDIN1 (SSO; with codeOverride, a code the broker refuses).</summary>
    private async Task AssertEndsInErrorAsync(string user, string password, string? codeOverride, ErrorCode brokerError)
    {
        await _standIn.ResetAsync();
        using var session = new PreSession(_standIn, user, password);
        // A null override leaves the normal SSO code in place. "not-a-code" makes the broker
        // refuse Authenticate.
        session.User.SsoCodeOverride = codeOverride;

        var execution = await session.RunAsync("SLtest+STANDIN1");

        Assert.Equal(PreSessionStates.Error, execution.CurrentState);
        var error = execution.Context.Get<WorkflowError>("WorkflowError");
        // BrokerErrorCode holds the enum member's name. For example, ErrorCode.AuthUserAuthFailure
        // is expected as "AuthUserAuthFailure", with the Generic category in both cases.
        Assert.Equal((WorkflowErrorCategory.Generic, brokerError.ToString()), (error.Category, error.BrokerErrorCode));
        // The descriptor for the Generic category must send the user back to sign-in as its main
        // recovery.
        Assert.Equal(PostAuthRecoveryKind.BackToSignIn, PostAuthErrorCategoryDescriptors.For(error.Category).PrimaryAction);
    }

    /// <summary>Codes the client can't place in a region fail before any endpoint is asked for.</summary>
    [Theory]
    [InlineData("abc")]
    [InlineData("ZZnowhere+ABC123")]
    public async Task CodeWithoutAKnownRegionFailsWithNoRequest(string code)
    {
        using var session = new PreSession(_standIn, "alice", "Passw0rd!");
        var context = new WorkflowContext();
        context.Set("RegistrationCode", code);

        var result = await GetAuthInfo(session).ExecuteAsync(context, CancellationToken.None);

        Assert.Equal("Failed", result.Trigger);
        // A BrokerLookups count of zero shows that the code was rejected before any endpoint was
        // resolved.
        Assert.Equal(0, session.Program.Endpoints.BrokerLookups);
        Assert.Equal(session.Localization.GetString("REGISTER_GENERIC_ERROR"), context.Get<string>("LastError"));
    }

    [Fact]
    public async Task UnknownCodeMapsToTheInvalidCodeError()
    {
        using var session = new PreSession(_standIn, "alice", "Passw0rd!");
        var context = new WorkflowContext();
        context.Set("RegistrationCode", "SLtest+UNKNOWN9");

        var result = await GetAuthInfo(session).ExecuteAsync(context, CancellationToken.None);

        Assert.Equal("Failed", result.Trigger);
        Assert.Equal(session.Localization.GetString("REGISTER_INVALID_CODE_ERROR"), context.Get<string>("LastError"));
        Assert.Equal(WorkflowErrorCategory.InvalidRegistrationCode, context.Get<WorkflowError>("WorkflowError").Category);
    }

    [Fact]
    public async Task RefusedBrokerEndpointsMapToTheConnectivityError()
    {
        using var session = new PreSession(_standIn, "alice", "Passw0rd!");
        // Port 0 lets the OS pick a free port. Stopping the listener after reading it leaves an
        // address where connections are refused.
        var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        closed.Start();
        session.Program.Endpoints.BaseUrl = $"http://127.0.0.1:{((System.Net.IPEndPoint)closed.LocalEndpoint).Port}";
        closed.Stop();
        var context = new WorkflowContext();
        context.Set("RegistrationCode", "SLtest+STANDIN1");

        // The trigger is not checked. Only the mapping of the refused connection to
        // REGISTER_NETWORK_ERROR and the Connectivity category is asserted.
        await GetAuthInfo(session).ExecuteAsync(context, CancellationToken.None);

        Assert.Equal(session.Localization.GetString("REGISTER_NETWORK_ERROR"), context.Get<string>("LastError"));
        Assert.Equal(WorkflowErrorCategory.Connectivity, context.Get<WorkflowError>("WorkflowError").Category);
    }

    /// <summary>A fresh sign-in that is handed a code goes on with that code, not to registration.</summary>
    [Fact]
    public async Task FreshSignInWithASuppliedCodeGoesOnWithThatCode()
    {
        using var session = new PreSession(_standIn, "alice", "Passw0rd!");
        var context = new WorkflowContext();
        // ForceFreshSignIn combined with a supplied code must give Succeeded, not a route back to
        // registration.
        context.Set("ForceFreshSignIn", true);
        context.Set("RegistrationCode", "SLtest+STANDIN1");

        var result = await new CheckSavedRegistrationStep(session.Program.Get<IRegistrationStore>()).ExecuteAsync(context, CancellationToken.None);

        Assert.Equal("Succeeded", result.Trigger);
    }

    /// <summary>The step as the workflow builds it.</summary>
    private static GetAuthInfoStep GetAuthInfo(PreSession session)
    {
        var p = session.Program;
        // Builds the step with the same dependencies the workflow passes, taken from the running
        // program. If the GetAuthInfoStep constructor changes, this call has to change with it.
        return new GetAuthInfoStep(p.Get<IServiceFactory>(), p.Endpoints, p.Get<IMessenger>(), p.Get<ISettingsService>(), p.Logger,
            session.Localization, p.Get<IRememberedUsernameService>(), p.Get<IDomainResolver>());
    }

    /// <summary>A device certificate issued by the stand-in's root, put where the signer looks (CurrentUser\My).</summary>
    private async Task<X509Certificate2> InstallDeviceCertificateAsync()
    {
        var response = await _standIn.Client.PostAsync("/standin/device-certificate", null);
        // The server returns the PKCS#12 bundle Base64-encoded under "Pfx". The null password
        // passed below means the bundle has no password.
        var pfx = Convert.FromBase64String((await response.Content.ReadFromJsonAsync<JsonObject>())!["Pfx"]!.GetValue<string>());
        // PersistKeySet keeps the private key after loading, so the copy added to the store can
        // still be used for signing. Exportable allows that key to be exported.
        var certificate = X509CertificateLoader.LoadPkcs12(pfx, null, X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        store.Add(certificate);
        return certificate;
    }

    private static void RemoveFromStore(X509Certificate2 certificate)
    {
        using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Removes the store entry that matches this certificate.
        store.Remove(certificate);
    }
}
