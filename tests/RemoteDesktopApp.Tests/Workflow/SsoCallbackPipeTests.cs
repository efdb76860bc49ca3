using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;

namespace RemoteDesktopApp.Tests.Workflow;

/// <summary>
/// The SSO callback launch hands the browser's details to the waiting sign-in page through the
/// secure pipe named after the OAuth state.
/// </summary>
public class SsoCallbackPipeTests
{
    [Fact]
    public async Task CallbackDetailsReachTheWaitingServerAndItsAnswerComesBack()
    {
        var state = Guid.NewGuid().ToString("N");
        var received = new TaskCompletionSource<SSOAuthenticationDetails>();
        SecureNamedPipeServer<SSOAuthenticationDetails, bool>? server = null;
        // As the sign-in page does, the handler stops the server before its answer is sent.
        server = new SecureNamedPipeServer<SSOAuthenticationDetails, bool>(state, details =>
        {
            server!.Stop();
            received.TrySetResult(details);
            return Task.FromResult(true);
        }, LogManager.GetNullLogger());
        var started = new TaskCompletionSource();
        server.ServerStarted += () => started.TrySetResult();
        var serving = server.StartAsync();
        await started.Task.WaitAsync(TimeSpan.FromSeconds(5));

        using var client = new SecureNamedPipeClient<SSOAuthenticationDetails, bool>(state, LogManager.GetNullLogger());
        await client.ConnectAsync();
        var answer = await client.SendAsync(new SSOAuthenticationDetails { Token = "code-1", State = state, AuthProvider = "IDC" });

        Assert.True(answer);
        var details = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(("code-1", state, "IDC"), (details.Token, details.State, details.AuthProvider));
        await serving.WaitAsync(TimeSpan.FromSeconds(5));
        server.Dispose();
    }
}
