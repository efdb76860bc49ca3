/*
 * Checks that LauncherRegionRegistry.Resolve ignores case (WSFRA finds wsfra) and that an unknown
 * code, wsmars, falls back to the default WSpdx entry.
 */
using WorkSpacesClient.Windows.Infrastructure;

namespace RemoteDesktopApp.Tests.Classic;

public class LauncherRegionRegistryTests
{
    [Theory]
    [InlineData("WSFRA", "wsfra", "prod.fra")]
    [InlineData("wsmars", "WSpdx", "prod.pdx")]
    public void Resolve_IgnoresCase_AndFallsBackToDefault(string region, string name, string marketplace)
    {
        var info = LauncherRegionRegistry.Resolve(region);

        Assert.Equal((name, marketplace), (info.Name, info.Marketplace));
    }
}
