/*
 * Tests LauncherHandoff's choice between handing off to the new app and staying classic. The base
 * class points XDG_DATA_HOME at a fresh temp folder, so both the preference file and the fake new
 * app live there; the file-based cases are therefore Unix-only. The positive case meets all three
 * conditions the negative cases take away one at a time: UseNewUI true, an installed app, and no
 * launcher marker. It then waits for the launched script to report the arguments it received. The
 * URI and SSO-callback parsers touch no files and run as plain theories.
 */
using WorkSpacesClient.Windows.Infrastructure;

namespace RemoteDesktopApp.Tests.Classic;

public class LauncherHandoffTests : ClassicAppData
{
    /// <summary>
    /// Puts a script where the per-user install keeps the new app; when started it writes the
    /// arguments it got, one a line, beside itself.
    /// </summary>
    private string InstallNewApp()
    {
        // Resolving the path under LocalAppData keeps the fake install inside the per-test temp
        // folder.
        var exe = Path.Combine(LocalAppData, LauncherHandoff.NewAppPerUserRelativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(exe)!);
        // The script writes to .tmp and then renames it to .args, so a test polling for .args
        // never reads a partly written file.
        File.WriteAllText(exe, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$0.tmp\" && mv \"$0.tmp\" \"$0.args\"\n");
        // Without the execute bit the hand-off could not start the script; Windows has no Unix
        // file modes, so the call is skipped there.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(exe, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return exe + ".args";
    }

    [UnixFact]
    public void HandsOffToNewApp_ForwardingArgsAndMarker_WhenUserChoseNewUi()
    {
        WritePreference("{\"UseNewUI\": true}");
        var argsFile = InstallNewApp();

        Assert.True(LauncherHandoff.TryHandOff(["--uri", "workspaces://open"]));

        // The app is started asynchronously, so this waits up to 100 × 100 ms = 10 s for the
        // arguments file.
        for (var i = 0; i < 100 && !File.Exists(argsFile); i++) Thread.Sleep(100);
        // The forwarded arguments keep their order, and the launcher marker is appended last.
        Assert.Equal(["--uri", "workspaces://open", LauncherHandoff.LaunchedByLauncherArg], File.ReadAllLines(argsFile));
    }

    [UnixFact]
    public void StaysClassic_WhenStartedByTheLauncher()
    {
        WritePreference("{\"UseNewUI\": true}");
        InstallNewApp();

        Assert.False(LauncherHandoff.TryHandOff([LauncherHandoff.LaunchedByLauncherArg]));
    }

    [UnixFact]
    public void StaysClassic_WithoutPreferenceFile()
    {
        InstallNewApp();

        Assert.False(LauncherHandoff.TryHandOff([]));
    }

    [UnixFact]
    public void StaysClassic_WhenNewAppIsNotInstalled()
    {
        WritePreference("{\"UseNewUI\": true}");

        Assert.False(LauncherHandoff.TryHandOff([]));
    }

    /// <summary>
    /// Covers three shapes: a value following --uri, --uri= with the quotes stripped, and a bare
    /// positional URI. A trailing --uri with no value yields null.
    /// </summary>
    [Theory]
    [InlineData(new[] { "--uri", "workspaces://a" }, "workspaces://a")]
    [InlineData(new[] { "--x", "--uri=\"workspaces://b\"" }, "workspaces://b")]
    [InlineData(new[] { "workspaces://c?x=1" }, "workspaces://c?x=1")]
    [InlineData(new[] { "--uri" }, null)]
    public void ExtractUriArg_ReadsEachShape(string[] args, string? expected) =>
        Assert.Equal(expected, LauncherHandoff.ExtractUriArg(args));

    /// <summary>
    /// A flow of OAUTH with a non-empty SsoState passes. An empty state fails even with an oauth
    /// flow, and a saml flow fails.
    /// </summary>
    [Theory]
    [InlineData("workspaces://cb?AuthFlow=OAUTH&SsoState=s1", true)]
    [InlineData("workspaces://cb?AuthFlow=oauth&SsoState=", false)]
    [InlineData("workspaces://cb?AuthFlow=saml&SsoState=s1", false)]
    public void IsSsoCallback_NeedsOauthFlowAndState(string uri, bool expected) =>
        Assert.Equal(expected, LauncherHandoff.IsSsoCallback(uri));
}
