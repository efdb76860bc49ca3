/*
 * Covers small persisted helpers: the version comparison that decides the update toast, the capped
 * session history, the device id, and the switch-back context file. Each store test writes with
 * one instance and reads with a fresh one on the same folder, so only what reached disk is
 * checked. The switch-back test reads the file back with its own record to check the JSON shape
 * the store writes.
 */
using System.Text.Json;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

namespace RemoteDesktopApp.Tests.App;

public sealed class SmallStoreTests : AppDataTest
{
    /// <summary>
    /// The toast shows only when the current version is newer than the last one seen; equal or
    /// older versions show nothing.
    /// </summary>
    [Theory]
    [InlineData("1.2.0.0", "1.1.9.0", true)]
    [InlineData("1.2.0.0", "1.2.0.0", false)]
    [InlineData("1.2.0.0", "1.3.0.0", false)]
    public void UpdateToast_ShowsOnlyAfterAnUpgrade(string current, string lastSeen, bool shown) =>
        Assert.Equal(shown, VersionComparer.ShouldShowUpdateToast(current, lastSeen));

    [Fact]
    public void SessionHistory_KeepsTheNewestUpToItsCap()
    {
        var store = new SessionHistoryStore(Logger, Folder, 5);
        for (var i = 1; i <= 7; i++)
        {
            store.AppendSessionId($"session-{i}");
            // The short sleep gives each appended entry a distinct time, so the newest-first order
            // checked below is fixed.
            Thread.Sleep(2);
        }

        var ids = new SessionHistoryStore(Logger, Folder, 5).GetRecentSessions().Select(e => e.SessionId);
        // Seven sessions appended with a cap of 5: sessions 1 and 2 are dropped, and the other
        // five come back newest first.
        Assert.Equal(new[] { "session-7", "session-6", "session-5", "session-4", "session-3" }, ids);
    }

    [Fact]
    public void DeviceId_IsTheSameOnTheNextRun()
    {
        var first = new WindowsDeviceIdentity(new AppDataPaths(Folder), Logger).GetDeviceUUID();
        var second = new WindowsDeviceIdentity(new AppDataPaths(Folder), Logger).GetDeviceUUID();
        // The id must parse as a GUID, and a second identity object on the same folder must return
        // the same value.
        Assert.True(Guid.TryParse(first, out _));
        Assert.Equal(first, second);
    }

    /// <summary>
    /// Holds only the two properties a reader of this file takes, and record equality compares both
    /// of them.
    /// </summary>
    private sealed record ClassicSwitchBackContext(string Region, string SessionId);

    [Fact]
    public void SwitchBackContext_IsWrittenInTheShapeTheClassicReaderTakes()
    {
        var path = Path.Combine(Folder, "SwitchBackFeedbackContext.json");
        Assert.True(new SwitchBackFeedbackContextStore(Logger, path).TryWrite("us-east-1", "session-42"));

        // Default System.Text.Json options match property names case-sensitively, so the file must
        // use the names Region and SessionId exactly.
        var read = JsonSerializer.Deserialize<ClassicSwitchBackContext>(File.ReadAllText(path));
        Assert.Equal(new ClassicSwitchBackContext("us-east-1", "session-42"), read);
    }
}
