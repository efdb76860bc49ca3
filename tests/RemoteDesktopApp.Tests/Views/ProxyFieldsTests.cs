/*
 * Runs ProxyValidator over a table of addresses and a few port strings, checking that each maps to
 * the expected ProxyValidationReason.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

namespace RemoteDesktopApp.Tests.Views;

/// <summary>
/// The rule the connections page and the proxy dialog check the custom proxy's address and port with.
/// </summary>
public class ProxyFieldsTests
{
    [Fact]
    public void AddressAcceptsHostsAndRoutableAddressesOnly()
    {
        // Surrounding spaces and a bracketed IPv6 literal pass. A host with a port, a three-part
        // IPv4, a leading-zero octet, an octet over 255, and IPv4 or IPv6 multicast are each
        // rejected with their own reason.
        var cases = new (string Address, ProxyValidationReason Expected)[]
        {
            ("proxy.example.test", ProxyValidationReason.Valid),
            (" 10.0.0.8 ", ProxyValidationReason.Valid),
            ("[2001:db8::1]", ProxyValidationReason.Valid),
            ("", ProxyValidationReason.Empty),
            ("192.168.1", ProxyValidationReason.AddressFormat),
            ("proxy.example.test:8080", ProxyValidationReason.AddressFormat),
            ("192.168.01.1", ProxyValidationReason.AddressLeadingZero),
            ("256.1.1.1", ProxyValidationReason.AddressOctetRange),
            ("224.0.0.1", ProxyValidationReason.AddressReserved),
            ("ff02::1", ProxyValidationReason.AddressReserved),
        };
        // The address is passed as the failure message so a failing row names itself.
        foreach (var (address, expected) in cases)
            Assert.True(expected == ProxyValidator.ValidateProxyAddress(address).Reason, address);
    }

    [Fact]
    public void PortIsAPlainNumberFromOneTo65535()
    {
        Assert.True(ProxyValidator.IsValidPort("8080"));
        Assert.Equal(ProxyValidationReason.PortNotNumeric, ProxyValidator.ValidatePort("80a").Reason);
        // "080" is numeric and in range yet rejected for its leading zero; 65536 is one past the
        // largest port.
        Assert.Equal(ProxyValidationReason.PortLeadingZero, ProxyValidator.ValidatePort("080").Reason);
        Assert.Equal(ProxyValidationReason.PortOutOfRange, ProxyValidator.ValidatePort("65536").Reason);
    }
}
