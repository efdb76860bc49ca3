namespace EUCRemoteDesktopLib.Models;

/// <summary>
/// NoProxy is 0 and therefore the default value of this enum.
/// </summary>
public enum ProxyType {
    NoProxy, //No proxy to be used
    SystemProxy, //Use the machine's proxy configuration
    CustomProxy //use proxy defined
}
