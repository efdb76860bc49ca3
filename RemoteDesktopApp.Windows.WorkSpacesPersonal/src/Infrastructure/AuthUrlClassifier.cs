using System;
using System.Web;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Classifies authentication page URLs into WarpDrive vs UnifiedSignIn page types.
/// Shared by both self-registration (AuthSignInViewModel) and reconnect (AuthReconnectViewModel) flows.
/// </summary>
public static class AuthUrlClassifier
{
    /// <summary>
    /// Matched by exact host equality only, so a subdomain of these hosts is not treated as a
    /// connectivity page.
    /// </summary>
    private static readonly string[] ConnectivityPatterns = new[]
    {
        "connectivity.amazonworkspaces.com",
        "connectivity-gamma.amazonworkspaces.com",
    };

    /// <summary>
    /// Entries with a leading dot match any subdomain and the bare domain. Entries without a dot
    /// also match any host ending in that text, since EndsWith does not check for a label boundary.
    /// </summary>
    private static readonly string[] WarpDrivePatterns = new[]
    {
        ".awsapps.com",
        "login.us-gov-home.awsapps.com",
        "warpspeed.us-iso-east-1.c2s.ic.gov",
        "warpspeed.us-iso-west-1.c2s.ic.gov",
        "warpspeed.us-isob-east-1.sc2s.sgov.gov",
        "warpspeed-prodish.us-iso-west-1.c2s.ic.gov",
        "warpspeed-prodish.us-isob-east-1.sc2s.sgov.gov",
    };

    private static readonly string[] UnifiedSignInPatterns = new[]
    {
        "signin.bellatia.amazon.com",
        ".apps.signin.bellatia",
        ".signin.bellatia",
        "us-iso-west-1.signin.c2shome.ic.gov",
        "us-iso-east-1.signin.c2shome.ic.gov",
        "us-isob-east-1.signin.sc2shome.sgov.gov",
        "us-gov-west-1.signin.amazonaws-us-gov.com",
    };

    /// <summary>
    /// Classifies a navigation URL as WarpDrive or UnifiedSignIn.
    /// WarpDrive detection takes priority — if the URL matches a warpdrive pattern, it wins.
    /// Detects Hard Block and Soft Block from connectivity.amazonworkspaces.com URLs.
    /// Defaults to WarpDrive for unknown URLs to preserve backward compatibility.
    /// </summary>
    public static AuthPageType Classify(string url)
    {
        // Default to WarpDrive for empty/null URLs (backward compatible with JS bridge-driven detection)
        if (string.IsNullOrWhiteSpace(url))
            return AuthPageType.WarpDrive;

        // Detect connectivity page (Hard Block / Soft Block)
        if (IsConnectivityUrl(url))
        {
            // The presence of a redirectUrl is the only difference between Soft Block and Hard
            // Block. Its value is not classified here.
            string? redirectUrl = ExtractRedirectUrl(url);
            if (!string.IsNullOrWhiteSpace(redirectUrl))
                return AuthPageType.SoftBlock;
            return AuthPageType.HardBlock;
        }

        string host;
        try
        {
            // Relative or malformed URLs throw here. They fall back to WarpDrive, the same as
            // unknown hosts.
            host = new Uri(url).Host;
        }
        catch
        {
            return AuthPageType.WarpDrive;
        }

        // WarpDrive check first — takes priority
        if (MatchesAnyPattern(host, WarpDrivePatterns))
            return AuthPageType.WarpDrive;

        // Only reached when no WarpDrive pattern matched, so a host that matches both lists counts
        // as WarpDrive.
        if (MatchesAnyPattern(host, UnifiedSignInPatterns))
            return AuthPageType.UnifiedSignIn;

        // Default to WarpDrive for unknown URLs (preserves existing behavior)
        return AuthPageType.WarpDrive;
    }

    /// <summary>
    /// Fast host-only check for Unified Sign-In pages.
    /// Does not involve HTML parsing or JS execution.
    /// For connectivity.amazonworkspaces.com, extracts redirectUrl and checks that.
    /// </summary>
    public static bool IsUnifiedSignInUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return false;

        // For connectivity URLs, check the redirectUrl param
        if (IsConnectivityUrl(url))
        {
            string? redirectUrl = ExtractRedirectUrl(url);
            // Recurses on the redirect target. A connectivity redirect that points at another
            // connectivity URL keeps unwrapping one level per call.
            return !string.IsNullOrWhiteSpace(redirectUrl) && IsUnifiedSignInUrl(redirectUrl);
        }

        string host;
        try
        {
            host = new Uri(url).Host;
        }
        catch
        {
            return false;
        }

        // WarpDrive takes priority
        if (MatchesAnyPattern(host, WarpDrivePatterns))
            return false;

        return MatchesAnyPattern(host, UnifiedSignInPatterns);
    }

    /// <summary>
    /// Extracts the host from a URL for logging purposes. Returns "UNKNOWN" if parsing fails.
    /// </summary>
    public static string GetUrlHost(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return "UNKNOWN";

        try
        {
            return new Uri(url).Host;
        }
        catch
        {
            return "UNKNOWN";
        }
    }

    private static bool MatchesAnyPattern(string host, string[] patterns)
    {
        foreach (string pattern in patterns)
        {
            // The second clause lets ".signin.bellatia" match the host "signin.bellatia" itself, which
            // EndsWith on the dotted pattern would miss.
            if (host.EndsWith(pattern, StringComparison.OrdinalIgnoreCase)
                || host.Equals(pattern.TrimStart('.'), StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsConnectivityUrl(string url)
    {
        string host;
        try
        {
            host = new Uri(url).Host;
        }
        catch
        {
            return false;
        }

        foreach (string pattern in ConnectivityPatterns)
        {
            if (host.Equals(pattern, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    private static string? ExtractRedirectUrl(string url)
    {
        try
        {
            var uri = new Uri(url);
            // ParseQueryString URL-decodes values, so an encoded redirectUrl comes back as a
            // usable absolute URL.
            var query = HttpUtility.ParseQueryString(uri.Query);
            return query.Get("redirectUrl");
        }
        catch
        {
            return null;
        }
    }
}
