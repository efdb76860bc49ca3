/*
 * Checks that settings saved by one settings object are read back by a new one and turned into the
 * connection settings for the remote desktop library. The first test maps proxy mode, address,
 * port and TCP-only onto the connection fields. The second expects a custom proxy with an empty
 * host to be reset to no proxy when it is loaded.
 */
using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Tests.App;

public sealed class SettingsServiceTests : AppDataTest
{
    [Fact]
    public async Task SavedSettings_ReloadAndFeedTheConnectionSettings()
    {
        var settings = NewSettings();
        settings.Settings.ProxyMode = ProxyMode.Custom;
        settings.Settings.CustomProxyAddress = "proxy.example.test";
        settings.Settings.CustomProxyPort = "3128";
        settings.Settings.UseTcpOnly = true;
        settings.Settings.Locale = "ja-JP";
        await settings.SaveAsync();

        var reloaded = NewSettings();
        Assert.Equal("ja-JP", reloaded.Settings.Locale);
        var connection = reloaded.GetConnectionSettings();
        Assert.Equal(ProxyType.CustomProxy, connection.ProxyType);
        Assert.Equal("proxy.example.test", connection.ProxyAddress);
        Assert.Equal("3128", connection.ProxyPort);
        Assert.True(connection.UseTCPOnlyForWSP);

        // Only the mode on the loaded object changes here, with no save, and the proxy type
        // follows, so GetConnectionSettings reads the current settings on each call.
        reloaded.Settings.ProxyMode = ProxyMode.OperatingSystem;
        Assert.Equal(ProxyType.SystemProxy, reloaded.GetConnectionSettings().ProxyType);
    }

    [Fact]
    public async Task CustomProxyWithoutHost_IsTurnedOffOnLoad()
    {
        var settings = NewSettings();
        settings.Settings.ProxyMode = ProxyMode.Custom;
        // Custom mode with an empty host, but with a port set and proxy-for-TCP on: the
        // combination the load is expected to repair.
        settings.Settings.CustomProxyAddress = "";
        settings.Settings.CustomProxyPort = "8080";
        settings.Settings.UseProxyForTcp = true;
        await settings.FlushAsync();

        var reloaded = NewSettings();
        Assert.Equal(ProxyMode.None, reloaded.Settings.ProxyMode);
        // The repair also turns off UseProxyForTcp, not only the mode.
        Assert.False(reloaded.Settings.UseProxyForTcp);
        Assert.Equal(ProxyType.NoProxy, reloaded.GetConnectionSettings().ProxyType);
        // The repair is written back, so the next start reads it too.
        Assert.Equal(ProxyMode.None, NewSettings().Settings.ProxyMode);
    }
}
