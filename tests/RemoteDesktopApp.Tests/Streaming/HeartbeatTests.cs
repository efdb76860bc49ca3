using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>
/// The SSO session heartbeat, built as AppBootstrap's heartbeat factory builds it, against the
/// stand-in (heartbeat interval 2 s in its data file).
/// </summary>
[Collection(StandInCollection.Name)]
public class HeartbeatTests(StandInServer standIn)
{
    private async Task<WorkSpacesHeartbeatComponent> StartAsync()
    {
        await standIn.ResetAsync();
        var signIn = await StandInSignIn.SignInAsync(standIn, sso: true);
        var context = signIn.Authenticated.SuccessDetails.SessionContext;
        // Only a session for which ShouldStartHeartbeat holds is worth testing here, so the SSO
        // sign-in must produce one.
        Assert.True(DcvSessionLauncher.ShouldStartHeartbeat(context));
        var heartbeat = new WorkSpacesHeartbeatComponent(
            new ServiceFactory(), new StandInEndpoints(standIn), context, StandInSignIn.RegistrationCode, LogManager.GetNullLogger());
        heartbeat.StartAsync();
        return heartbeat;
    }

    [Fact]
    public async Task ItRenewsAtTheIntervalTheServiceGives()
    {
        using var heartbeat = await StartAsync();

        var beats = await WaitForAsync(async () => await standIn.ReceivedAsync("Heartbeats"), b => b.Count >= 2, TimeSpan.FromSeconds(15));

        var first = DateTimeOffset.Parse((string)beats[0]!["At"]!);
        var second = DateTimeOffset.Parse((string)beats[1]!["At"]!);
        // With the data file's 2 s interval, the 1.5–4 s window leaves room for timer and request
        // delays.
        Assert.InRange(second - first, TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(4));
        Assert.StartsWith("application/x-amz-json-1.1", (string)beats[0]!["ContentType"]!);
    }

    [Fact]
    public async Task ARefusedHeartbeatFails()
    {
        using var heartbeat = await StartAsync();
        var failed = new TaskCompletionSource<string>();
        heartbeat.Failed += reason => failed.TrySetResult(reason);

        // The next ten heartbeat requests are refused with 403, so the failure does not depend on
        // a single request.
        await standIn.FailAsync("/sso/heartbeat", 403, count: 10);

        // WhenAny returns the failed task only if Failed fired within the 15 s delay.
        Assert.Same(failed.Task, await Task.WhenAny(failed.Task, Task.Delay(TimeSpan.FromSeconds(15))));
        Assert.Contains("403", failed.Task.Result);
    }

    /// <summary>
    /// Reads at least once, then every 200 ms until done holds or the deadline passes. A timeout
    /// leaves done false and fails the final assertion, so callers never get an unfinished value.
    /// </summary>
    private static async Task<T> WaitForAsync<T>(Func<Task<T>> read, Func<T, bool> done, TimeSpan timeout)
    {
        var deadline = DateTime.UtcNow + timeout;
        var value = await read();
        while (!done(value) && DateTime.UtcNow < deadline)
        {
            await Task.Delay(200);
            value = await read();
        }
        Assert.True(done(value));
        return value;
    }
}
