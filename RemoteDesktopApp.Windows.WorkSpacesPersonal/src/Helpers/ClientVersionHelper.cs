using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

/// <summary>
/// The client's version as reported to services: the program's assembly version, the value
/// BrokerEndpointResolver.GetProductVersion gives the broker calls.
/// </summary>
internal static class ClientVersionHelper
{
    public static string GetClientVersion() =>
        typeof(ClientVersionHelper).Assembly.GetName().Version?.ToString() ?? ApplicationConstants.DefaultProductVersion;
}
