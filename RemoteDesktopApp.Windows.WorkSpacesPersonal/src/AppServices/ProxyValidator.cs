using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Strict validator for explicit per-app proxy settings. Rejects forms that
/// HttpClient/WebProxy accepts but that cannot be the user's intended proxy
/// destination:
/// - bare numeric hostname (e.g., "203", "192.168.1")
/// - IPv4 octets > 255 or with leading zeros (e.g., "256.1.1.1", "192.168.01.1")
/// - reserved IPv4 (0.0.0.0/8, 224.0.0.0 and above) and IPv6 (::, ff00::/8, 0100::/64)
/// - hostname labels longer than 63 chars or total > 253 chars
/// - ports outside 1..65535 or with leading zeros.
/// </summary>
public static class ProxyValidator
{
    // Numeric-dot chain that could possibly be an IPv4 input (digits + dots only).
    private static readonly Regex Ipv4LikeRegex = new(
        @"^[0-9]+(\.[0-9]+)*$",
        RegexOptions.Compiled);

    // Well-formed IPv4: four octets 0-255, no leading zeros.
    private static readonly Regex Ipv4ExactRegex = new(
        @"^(\d{1,3})\.(\d{1,3})\.(\d{1,3})\.(\d{1,3})$",
        RegexOptions.Compiled);

    // RFC 1035 / 1123 hostname label. Letter or digit start; interior allows
    // letter/digit/hyphen. Hostnames and DNS labels are case-insensitive.
    private static readonly Regex HostnameLabelRegex = new(
        @"^[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?$",
        RegexOptions.Compiled);

    private static readonly Regex DigitsRegex = new(
        @"^\d+$",
        RegexOptions.Compiled);

    public static bool IsValidProxyAddress(string? address) =>
        ValidateProxyAddress(address).IsValid;

    public static bool IsValidPort(string? port) =>
        ValidatePort(port).IsValid;

    public static ProxyValidationResult ValidateProxyAddress(string? address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return ProxyValidationResult.Empty;
        }

        // Every check below works on the trimmed text, so surrounding spaces never cause a
        // rejection.
        var trimmed = address.Trim();

        // IPv6 bracketed form: [::1] — strip brackets before classification.
        if (trimmed.Length >= 2 && trimmed[0] == '[' && trimmed[^1] == ']')
        {
            // Only a fully bracketed value is unwrapped; "[::1" keeps its bracket and then fails
            // IPv6 parsing.
            trimmed = trimmed[1..^1];
        }

        // Reject any scope identifier (e.g. "fe80::1%eth0", "::1%2") outright —
        // some HttpClient paths may route scoped addresses but the user's intent
        // is a routable destination and scope IDs are not portable.
        if (trimmed.Contains('%'))
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressFormat);
        }

        // IPv6 presence check BEFORE the IPv4 regex — "::1" contains no dot so
        // would otherwise fall to hostname path and fail silently. Accept any
        // input containing a colon and let IPAddress.TryParse + family check decide.
        if (trimmed.Contains(':'))
        {
            // Any colon routes here, so "host:8080" is treated as IPv6 and rejected; ports must go
            // through ValidatePort separately.
            return ValidateIpv6(trimmed);
        }

        // Octet-like chain → must be a well-formed IPv4.
        if (Ipv4LikeRegex.IsMatch(trimmed))
        {
            // Chains like "192.168.1" or "203" land here and fail the four-octet match rather than
            // being taken as hostnames.
            return ValidateIpv4(trimmed);
        }

        return ValidateHostname(trimmed);
    }

    public static ProxyValidationResult ValidatePort(string? port)
    {
        if (string.IsNullOrWhiteSpace(port))
        {
            return ProxyValidationResult.Empty;
        }

        var trimmed = port.Trim();
        // Unlike int.TryParse, this rejects signs and inner spaces such as "+80" or "8 0".
        if (!DigitsRegex.IsMatch(trimmed))
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.PortNotNumeric);
        }

        // Multi-digit with leading zero ("08") rejected — different proxy tools
        // interpret this inconsistently (some as hex, some as octal).
        if (trimmed.Length > 1 && trimmed[0] == '0')
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.PortLeadingZero);
        }

        // TryParse also catches digit strings too long for int, e.g. "99999999999", reported as
        // out of range.
        if (!int.TryParse(trimmed, out var value) || value < 1 || value > 65535)
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.PortOutOfRange);
        }

        return ProxyValidationResult.Ok;
    }

    private static ProxyValidationResult ValidateIpv4(string input)
    {
        var match = Ipv4ExactRegex.Match(input);
        if (!match.Success)
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressFormat);
        }

        var octets = new int[4];
        for (var i = 0; i < 4; i++)
        {
            var segment = match.Groups[i + 1].Value;
            // Checked before parsing so "01" is reported as a leading zero rather than accepted as
            // 1.
            if (segment.Length > 1 && segment[0] == '0')
            {
                return ProxyValidationResult.Fail(ProxyValidationReason.AddressLeadingZero);
            }

            // Safe to parse: the regex limits each group to 1–3 digits, so the value is at most
            // 999.
            var value = int.Parse(segment);
            if (value > 255)
            {
                return ProxyValidationResult.Fail(ProxyValidationReason.AddressOctetRange);
            }

            octets[i] = value;
        }

        // Block-list of reserved / non-routable destinations that would be
        // accepted syntactically but not usable as a proxy host.
        if (octets[0] == 0)
        {
            // 0.0.0.0/8 — "this network"; loopback alias on some stacks. Block.
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressReserved);
        }
        // Covers 224 through 255 in the first octet; 127.x and private ranges are still accepted.
        if (octets[0] >= 224)
        {
            // 224.0.0.0/4 multicast + 240.0.0.0/4 reserved → never valid proxy hosts.
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressReserved);
        }
        return ProxyValidationResult.Ok;
    }

    private static ProxyValidationResult ValidateIpv6(string input)
    {
        if (!IPAddress.TryParse(input, out var parsed) ||
            parsed.AddressFamily != AddressFamily.InterNetworkV6)
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressFormat);
        }

        // Block IPv6 unspecified (::).
        if (IPAddress.IPv6Any.Equals(parsed))
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressReserved);
        }

        // Always 16 bytes here, since the family was confirmed as IPv6 above.
        var bytes = parsed.GetAddressBytes();

        // fc00::/7 unique-local — still valid on many networks, but unusual as a
        // proxy destination. Keep it permissive here (enterprise VPN proxies exist).

        // IPv6 multicast ff00::/8 → never a valid unicast proxy host.
        if (bytes[0] == 0xff)
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressReserved);
        }

        // Block the 0100::/64 discard-only prefix.
        if (bytes[0] == 0x01 && bytes[1] == 0x00 && bytes[2] == 0x00 && bytes[3] == 0x00 &&
            bytes[4] == 0x00 && bytes[5] == 0x00 && bytes[6] == 0x00 && bytes[7] == 0x00)
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressReserved);
        }

        return ProxyValidationResult.Ok;
    }

    private static ProxyValidationResult ValidateHostname(string input)
    {
        // Reject bare numeric dot chains — they're almost certainly a typo or a
        // malformed IP (which a tool might otherwise treat as a hostname → DNS
        // lookup failure at runtime).
        if (Ipv4LikeRegex.IsMatch(input))
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressFormat);
        }

        // RFC 1035: whole FQDN ≤ 253 chars (accounting for trailing dot).
        if (input.Length > 253)
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressHostnameTooLong);
        }

        // A trailing dot representing FQDN root is allowed syntactically by some
        // DNS resolvers but most HTTP proxy tools don't accept it.
        if (input.EndsWith('.'))
        {
            return ProxyValidationResult.Fail(ProxyValidationReason.AddressFormat);
        }

        // Split yields an empty label for "a..b" or a leading dot, which the label regex rejects.
        foreach (var label in input.Split('.'))
        {
            if (!HostnameLabelRegex.IsMatch(label))
            {
                return ProxyValidationResult.Fail(ProxyValidationReason.AddressFormat);
            }
        }

        return ProxyValidationResult.Ok;
    }
}
