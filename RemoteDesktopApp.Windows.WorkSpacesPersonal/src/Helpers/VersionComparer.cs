namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

/// <summary>
/// Decides whether the "updated to version" toast is shown.
/// </summary>
internal static class VersionComparer
{
    /// <summary>
    /// True only after an upgrade: a version was recorded before and the running version is
    /// newer. A first run (nothing recorded), the same version, a downgrade, or a version that
    /// doesn't parse shows nothing.
    /// </summary>
    public static bool ShouldShowUpdateToast(string currentVersion, string? lastVersionSeen)
    {
        if (string.IsNullOrWhiteSpace(lastVersionSeen))
        {
            return false;
        }

        return Version.TryParse(currentVersion, out var current)
            && Version.TryParse(lastVersionSeen, out var last)
            && current > last;
    }
}
