/*
 * Fullscreen display choices and proxy modes; in each enum, the first member is the default value.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

public enum FullscreenMode
{
    FullscreenCurrentDisplay,
    FullscreenAllDisplays,
    FullscreenSelectedDisplays
}

public enum ProxyMode
{
    None,
    OperatingSystem,
    Custom
}
