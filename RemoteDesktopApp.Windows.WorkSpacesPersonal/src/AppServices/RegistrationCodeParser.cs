using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using System.Text.RegularExpressions;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Pure static helpers for registration code parsing, region resolution, and
/// display‑name derivation. No I/O — safe to call from any thread / test.
/// </summary>
public static class RegistrationCodeParser
{
    /// <summary>
    /// Requires a dotted name ending in a 2–63 letter label, 4–253 chars total, optional trailing
    /// dot; "ws+abc" has no dot, so it is never an alias.
    /// </summary>
    private static readonly Regex _fqdnRegex = new(
        @"(?=^.{4,253}\.?$)(^((?!-)[a-zA-Z0-9-]{1,63}(?<!-)\.)+[a-zA-Z]{2,63}\.?$)",
        RegexOptions.Compiled);

    /// <summary>
    /// Returns <c>true</c> if the value looks like a FQDN (a connection alias)
    /// rather than a registration code (e.g., <c>wspdx+abc123</c>).
    /// </summary>
    public static bool IsConnectionAlias(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        return _fqdnRegex.IsMatch(value.Trim());
    }

    /// <summary>
    /// Extracts the region prefix from the registration code (everything before the '+').
    /// </summary>
    /// <param name="registrationCode">Full registration code, e.g. "ws-test+abc123"</param>
    /// <returns>Region prefix, e.g. "ws-test", or null if parsing fails</returns>
    public static string? GetRegionKey(string? registrationCode)
    {
        if (string.IsNullOrWhiteSpace(registrationCode))
            return null;

        // The Registration Code is a connection name/FQDN
        var code = registrationCode.Trim();
        if (IsConnectionAlias(code))
            return null;
        
        // Exactly one '+' is required; "a+b+c" gives three parts and returns null.
        var parts = code.Split('+');
        if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]))
            return null;

        return parts[0];
    }

    /// <summary>
    /// Parses the registration code and returns the matching Region, or null if the prefix is unknown.
    /// When <paramref name="resolvedRegionKey"/> is supplied (alias path), the local parse is skipped.
    /// </summary>
    public static Region? ResolveRegion(string? registrationCode, string? resolvedRegionKey = null)
    {
        // A supplied key wins even when the code also has a prefix; lookup in Regions.All uses
        // that dictionary's own key comparison.
        var regionKey = !string.IsNullOrWhiteSpace(resolvedRegionKey)
            ? resolvedRegionKey
            : GetRegionKey(registrationCode);

        if (string.IsNullOrEmpty(regionKey))
            return null;

        return Regions.All.TryGetValue(regionKey, out var region) ? region : null;
    }

    /// <summary>
    /// Derives a human-readable display name from a registration code for diagnostics
    /// and logs. Known prefixes are looked up in <see cref="Regions.All"/>; for unknown
    /// prefixes, the leading <c>ws</c>/<c>sl</c>/<c>fr</c> is stripped and the rest is
    /// mapped on a best-effort basis.
    /// Returns <c>null</c> if the registration code is malformed.
    /// </summary>
    public static string? DeriveDisplayRegion(string? registrationCode)
    {
        // Unlike GetRegionKey this does not trim or reject aliases, and splits at the first '+'
        // only, so "ws+a+b" still yields "ws".
        if (string.IsNullOrEmpty(registrationCode))
            return null;

        var plusIndex = registrationCode.IndexOf('+');
        // A leading '+' (index 0) means an empty prefix and is rejected alongside a missing '+'.
        if (plusIndex <= 0)
            return null;

        var regionKey = registrationCode[..plusIndex];

        // Exact match in Regions.All.
        if (Regions.All.TryGetValue(regionKey, out var info))
        {
            return EndpointRegionToDisplayName(info.EndpointRegion, info.Realm);
        }

        // Try to map without solution prefix (ws/sl/fr).
        var strippedRegion = StripKnownPrefix(regionKey);
        if (strippedRegion != null)
        {
            return EndpointRegionToDisplayName(strippedRegion, realm: null);
        }

        return null;
    }

    // ── Private helpers ─────────────────────────────────────────────────────────

    private static string EndpointRegionToDisplayName(string endpointRegion, string? realm)
    {
        if (realm is "gamma" or "beta" or "test")
        {
            var friendlyName = EndpointRegionToFriendlyName(endpointRegion);
            var realmLabel = realm switch
            {
                "gamma" => "Gamma",
                "beta"  => "Beta",
                "test"  => "Test",
                _       => realm,
            };
            // An unknown endpoint falls back to its upper-cased text, so this detects "no friendly
            // name" and shows only the realm label.
            if (friendlyName == endpointRegion.ToUpperInvariant())
            {
                return $"{realmLabel} (Internal)";
            }
            if (endpointRegion is "pdx" or "iad")
            {
                return $"{realmLabel} (Internal)";
            }
            return $"{realmLabel} — {friendlyName}";
        }

        // A null or other realm goes straight to the friendly name, e.g. ("dub", null) gives "EU
        // (Ireland)".
        return EndpointRegionToFriendlyName(endpointRegion);
    }

    private static string EndpointRegionToFriendlyName(string endpointRegion)
    {
        return endpointRegion.ToLowerInvariant() switch
        {
            "pdx" => "US West (Oregon)",
            "iad" => "US East (N. Virginia)",
            "cmh" => "US East (Ohio)",
            "dub" => "EU (Ireland)",
            "fra" => "EU (Frankfurt)",
            "lhr" => "EU (London)",
            "nrt" => "Asia Pacific (Tokyo)",
            "sin" => "Asia Pacific (Singapore)",
            "syd" => "Asia Pacific (Sydney)",
            "icn" => "Asia Pacific (Seoul)",
            "bom" => "Asia Pacific (Mumbai)",
            "kul" => "Asia Pacific (Malaysia)",
            "yul" => "Canada (Central)",
            "gru" => "South America (São Paulo)",
            "tlv" => "Israel (Tel Aviv)",
            "cpt" => "Africa (Cape Town)",
            "zhy" => "China (Ningxia)",
            "pdt" => "BELLATIA GovCloud (US-West)",
            "osu" => "BELLATIA GovCloud (US-East)",
            "dca" => "BELLATIA Top Secret (US-East)",
            "apa" => "BELLATIA Top Secret (US-West)",
            "lck" => "BELLATIA Secret (US-East)",
            "gamma" => "Gamma (Internal)",
            "beta"  => "Beta (Internal)",
            "test"  => "Test (Internal)",
            _       => endpointRegion.ToUpperInvariant(),
        };
    }

    /// <summary>
    /// Strips any "ws", "sl" or "fr" start, so "wspdx" becomes "pdx"; a bare "ws" leaves nothing
    /// and returns null.
    /// </summary>
    private static string? StripKnownPrefix(string regionKey)
    {
        var lower = regionKey.ToLowerInvariant();

        string? stripped = null;
        if (lower.StartsWith("ws"))
        {
            stripped = regionKey[2..].ToLowerInvariant();
        }
        else if (lower.StartsWith("sl"))
        {
            stripped = regionKey[2..].ToLowerInvariant();
        }
        else if (lower.StartsWith("fr"))
        {
            stripped = regionKey[2..].ToLowerInvariant();
        }

        if (!string.IsNullOrEmpty(stripped))
            return stripped;

        return null;
    }
}
