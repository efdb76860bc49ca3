/*
 * Maps Windows' connectivity level for the current internet profile onto the app's own
 * NetworkConnectivityLevel. When there is no such profile, or the value is unknown, the result is
 * None.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;
using WinConnectivity = Windows.Networking.Connectivity;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;

/// <summary>
/// Reads the OS connectivity level of the current internet connection profile.
/// </summary>
internal sealed class WindowsNetworkStatusProvider : INetworkStatusProvider
{
    public NetworkConnectivityLevel GetNetworkConnectivityLevel()
    {
        var profile = WinConnectivity.NetworkInformation.GetInternetConnectionProfile();
        // A null profile means Windows has no connection profile that reaches the internet, which
        // the code reports as None.
        if (profile is null)
        {
            return NetworkConnectivityLevel.None;
        }

        return MapConnectivityLevel(profile.GetNetworkConnectivityLevel());
    }

    private static NetworkConnectivityLevel MapConnectivityLevel(WinConnectivity.NetworkConnectivityLevel level)
    {
        // Each known Windows value maps to the member of the same name. Any other value falls
        // through to None.
        return level switch
        {
            WinConnectivity.NetworkConnectivityLevel.None => NetworkConnectivityLevel.None,
            WinConnectivity.NetworkConnectivityLevel.LocalAccess => NetworkConnectivityLevel.LocalAccess,
            WinConnectivity.NetworkConnectivityLevel.ConstrainedInternetAccess => NetworkConnectivityLevel.ConstrainedInternetAccess,
            WinConnectivity.NetworkConnectivityLevel.InternetAccess => NetworkConnectivityLevel.InternetAccess,
            _ => NetworkConnectivityLevel.None,
        };
    }
}
