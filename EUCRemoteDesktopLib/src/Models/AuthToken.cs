/*
 * Holds a token string together with its expiration timestamp, stored as a long.
 */
namespace EUCRemoteDesktopLib.Models;

public class AuthToken
{
    public long ExpirationTimestamp { get; set; }

    public string Value { get; set; }
}
