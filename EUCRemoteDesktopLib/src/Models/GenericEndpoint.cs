/*
 * Immutable pair of a URL string and its EndpointType, set at construction.
 */
namespace EUCRemoteDesktopLib.Models;

public class GenericEndpoint
{
    public GenericEndpoint(string url, EndpointType type)
    {
        Url = url;
        Type = type;
    }

    public string Url { get; }
    public EndpointType Type { get; }
}
