using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Default <see cref="IDeviceIdentity"/>. The device UUID is created once and kept in the app data
/// folder the way <see cref="ClientUserIdentity"/> keeps its id, so every run of the client on this
/// device reports the same id.
/// </summary>
internal sealed class WindowsDeviceIdentity(IAppDataPaths appDataPaths, ILogger? logger = null) : IDeviceIdentity
{
    private readonly ClientUserIdentity _stored = new(appDataPaths.AppDataFolder, logger, ".device_id");

    public string GetDeviceUUID() => _stored.GetClientUserId();
}
