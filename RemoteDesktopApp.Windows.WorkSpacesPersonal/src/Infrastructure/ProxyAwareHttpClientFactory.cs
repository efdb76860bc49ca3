using System.Net;
using System.Net.Http;
using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Builds an <see cref="HttpClient"/> that goes through the proxy the user chose in the connection
/// settings (none, the system proxy, or a custom host and port).
/// </summary>
internal static class ProxyAwareHttpClientFactory
{
    public static HttpClient Create(ISettingsService settingsService)
    {
        var proxySettings = settingsService.GetConnectionSettings();
        var handler = new HttpClientHandler();
        switch (proxySettings.ProxyType)
        {
            case ProxyType.NoProxy:
                handler.UseProxy = false;
                break;
            case ProxyType.CustomProxy:
                handler.UseProxy = true;
                handler.Proxy = new WebProxy($"http://{proxySettings.ProxyAddress}:{proxySettings.ProxyPort}");
                break;
            default:
                handler.UseProxy = true;
                handler.Proxy = HttpClient.DefaultProxy;
                break;
        }

        return new HttpClient(handler);
    }
}
