using System.Reflection;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Utilities;

/// <summary>
/// Produces version strings in the form Major.Minor.Build.
/// </summary>
internal static class VersionHelper
{
    /// <summary>
    /// Never throws. Returns "Unknown" when neither source gives a version.
    /// </summary>
    public static string GetDcvSdkVersion()
    {
        try
        {
            // Try to get version from DcvWpf library
            var dcvVersion = DcvWpf.Dcv.LibraryInformation.ClientVersion;
            if (dcvVersion != null)
            {
                // The runtime library version is preferred over the version that was referenced at
                // build time.
                return $"{dcvVersion.Major}.{dcvVersion.Minor}.{dcvVersion.Build}";
            }

            // Fallback: try to find assembly reference version
            var dcvWpfAssembly = Assembly.GetEntryAssembly()?.GetReferencedAssemblies()
                .FirstOrDefault(a => a.Name == "DcvWpf");

            if (dcvWpfAssembly?.Version != null)
            {
                var version = dcvWpfAssembly.Version;
                return $"{version.Major}.{version.Minor}.{version.Build}";
            }
        }
        catch
        {
            // Fallback if version detection fails
            return "Unknown";
        }

        // Reached when neither the library nor the entry assembly reports a version.
        return "Unknown";
    }

    /// <summary>
    /// Formats a version string to remove the build number (keeps only Major.Minor.Patch).
    /// For example, "5.30.0.8185" becomes "5.30.0".
    /// </summary>
    public static string FormatVersionWithoutBuild(string version)
    {
        // version must not be null. A string with three or fewer parts, such as "5.30", is
        // returned unchanged.
        var parts = version.Split('.');
        if (parts.Length > 3)
        {
            // Take only Major.Minor.Patch (first 3 parts)
            return string.Join(".", parts[0], parts[1], parts[2]);
        }
        return version;
    }
}
