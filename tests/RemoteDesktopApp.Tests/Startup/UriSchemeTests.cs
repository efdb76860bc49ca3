using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;

namespace RemoteDesktopApp.Tests.Startup;

public class UriSchemeTests
{
    [Fact]
    public void ARegistrationUriLaunchYieldsCodeUsernameAndMfaCode()
    {
        // The username itself holds an "@", so the split falls at the last one. %2B comes back as
        // "+", giving wsiad+ABC+1; a bare code yields null username and MFA code.
        var target = CommandLineParser.Parse(["workspaces://jane@corp.example@wsiad+ABC%2B1?MfaCode=123456", "--launched-by=launcher"]).LaunchTarget!;

        Assert.False(UriSchemeHandler.IsSsoCallback(target));
        Assert.Equal(new RegistrationCodeUriData("wsiad+ABC+1", "jane@corp.example", "123456"), UriSchemeHandler.ParseRegistrationCodeUri(target));
        Assert.Equal(new RegistrationCodeUriData("wsiad+ABC", null, null), UriSchemeHandler.ParseRegistrationCodeUri("workspaces://wsiad+ABC"));
    }

    [Fact]
    public void AnSsoCallbackIsRecognisedAndNotTakenForARegistration()
    {
        const string callback = "workspaces://Org?AuthFlow=oauth&SsoState=s1&SsoAuthCode=c1";

        Assert.Equal(callback, UriSchemeHandler.ExtractUriArgument(["--uri", callback, "--launched-by=launcher"]));
        Assert.True(UriSchemeHandler.IsSsoCallback(callback));
        Assert.Null(UriSchemeHandler.ParseRegistrationCodeUri(callback));
        // A callback with an empty SsoState and no SsoAuthCode is not recognised.
        Assert.False(UriSchemeHandler.IsSsoCallback("workspaces://Org?AuthFlow=oauth&SsoState="));
    }

    [Fact]
    public async Task TheCallbackReachesTheWaitingPipeServer()
    {
        var state = Guid.NewGuid().ToString("N");
        var received = new TaskCompletionSource<SSOAuthenticationDetails>();
        // The pipe is named by the SSO state (a GUID in "N" form), so only a callback carrying
        // this state reaches it; the handler answers true.
        using var server = new SecureNamedPipeServer<SSOAuthenticationDetails, bool>(state, details =>
        {
            received.TrySetResult(details);
            return Task.FromResult(true);
        }, LogManager.GetNullLogger());
        var started = new TaskCompletionSource();
        server.ServerStarted += () => started.TrySetResult();
        var serving = server.StartAsync();
        // The callback is sent only after ServerStarted fires, so the client never looks for a
        // pipe that does not exist yet.
        await started.Task.WaitAsync(TimeSpan.FromSeconds(5));

        Assert.True(await UriSchemeHandler.TryHandleSsoCallbackAsync(
            $"workspaces://Org?AuthFlow=oauth&SsoState={state}&SsoAuthCode=code-1", LogManager.GetNullLogger()));

        var details = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(("code-1", state), (details.Token, details.State));
        server.Stop();
        await serving.WaitAsync(TimeSpan.FromSeconds(5));
    }

    [Fact]
    public async Task ACallbackWithNoWaitingInstanceIsNotDelivered()
    {
        // A fresh state has no server listening, so delivery reports false instead of throwing.
        Assert.False(await UriSchemeHandler.TryHandleSsoCallbackAsync(
            $"workspaces://Org?AuthFlow=oauth&SsoState={Guid.NewGuid():N}&SsoAuthCode=c", LogManager.GetNullLogger()));
    }
}
