/*
 * Extends the library's device identity provider with a synchronous getter for a device UUID
 * string.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

public interface IDeviceIdentity : EUCRemoteDesktopLib.Services.IDeviceIdentityProvider
{
    string GetDeviceUUID();
}
