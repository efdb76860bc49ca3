/*
 * Checks that the default localization table has text for the keys the screens look up. For every
 * disconnect category, the title and message keys must resolve to something other than the key
 * itself, which the test takes as a sign that the entry is missing.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Tests.App;

public sealed class StringTableTests
{
    [Fact]
    public void TheDefaultTable_GivesTextForTheKeysTheScreensUse()
    {
        var loc = LocalizationManager.Instance;
        foreach (var category in Enum.GetValues<DisconnectReasonCategory>())
        {
            var d = DisconnectedCategoryDescriptors.For(category);
            Assert.NotEqual(d.TitleKey, loc.GetString(d.TitleKey));
            Assert.NotEqual(d.MessageKey, loc.GetString(d.MessageKey));
        }

        // A fixed 9:00 timestamp keeps the expected greeting independent of when the test runs.
        Assert.Equal("Good morning", GreetingProvider.Get(loc, new DateTime(2026, 1, 1, 9, 0, 0)));
        // The counter text is a format string that takes the used count first, then the total.
        Assert.Equal("3 of 50 used", string.Format(loc["WORKSPACE_COUNTER_USED"], 3, 50));
    }
}
