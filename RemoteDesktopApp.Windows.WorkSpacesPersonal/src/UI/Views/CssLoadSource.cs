namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

// The 4 tiers of the custom-CSS fallback chain in the UserWebView
// - Remote: remote fetch succeeded.
// - LocalFile: remote fetch failed; WebTheme/ bundled file used.
// - Cache: remote and LocalFile both failed; cached remote content reinjected.
// - Failed: all three failed; no body injected.
internal enum CssLoadSource
{
    /// <summary>
    /// The order follows the fallback chain: Remote, LocalFile, Cache, then Failed.
    /// </summary>
    Remote,
    LocalFile,
    Cache,
    Failed,
}
