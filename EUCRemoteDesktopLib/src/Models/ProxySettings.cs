/*
 * Describes how connections reach the network: through the system proxy, with no proxy, or through
 * a custom address and port, plus three WSP transport flags. Equality ignores case in the address
 * and port. The hash code upper-cases both values, so objects that compare equal also hash alike.
 */
using System;

namespace EUCRemoteDesktopLib.Models;

public class ProxySettings
{
    public string ProxyAddress { get; set; }
    public string ProxyPort { get; set; }
    public ProxyType ProxyType { get; set; }
    
    public bool UseTCPOnlyForWSP { get; set; }
    public bool UseProxyForWSPTCP { get; set; }
    public bool UseDualStackIPv6 { get; set; }

    /// <summary>
    /// Built once by the static constructor and returned on every SystemProxy read. Its properties
    /// stay settable, so a change made through it is seen by every reader.
    /// </summary>
    private static ProxySettings _systemProxy;
    public static ProxySettings SystemProxy => _systemProxy;
    static ProxySettings()
    {
        _systemProxy = new ProxySettings()
        {
            ProxyType = ProxyType.SystemProxy
        };
    }
    
    public override bool Equals(object o)
    {
        ProxySettings oPS = o as ProxySettings;
        if (oPS == null)
        {
            return false;
        }
        
        // Example: addresses "Proxy.Local" and "proxy.local" with the same port and flags compare
        // equal. Two null ports also match, but a null port against "8080" does not.
        return (this.ProxyType == oPS.ProxyType &&
            String.Equals(this.ProxyPort, oPS.ProxyPort, StringComparison.InvariantCultureIgnoreCase) &&
            String.Equals(this.ProxyAddress, oPS.ProxyAddress, StringComparison.InvariantCultureIgnoreCase) &&
            this.UseTCPOnlyForWSP == oPS.UseTCPOnlyForWSP &&
            this.UseProxyForWSPTCP == oPS.UseProxyForWSPTCP &&
            this.UseDualStackIPv6 == oPS.UseDualStackIPv6);
    }
    
    public override int GetHashCode()
    {
        return HashCode.Combine(this.ProxyType, this.ProxyAddress?.ToUpperInvariant(), this.ProxyPort?.ToUpperInvariant(), this.UseTCPOnlyForWSP, this.UseProxyForWSPTCP, this.UseDualStackIPv6);
    }
    
    public override string ToString()
    {
        switch (this.ProxyType)
        {
            case ProxyType.SystemProxy:
            case ProxyType.NoProxy:
            default:
                return $"{this.ProxyType}";
            // Only this case adds the address and port, for example "CustomProxy -> proxy:8080".
            case ProxyType.CustomProxy:
                return $"{this.ProxyType} -> {this.ProxyAddress}:{this.ProxyPort}";
        }
    }
}
