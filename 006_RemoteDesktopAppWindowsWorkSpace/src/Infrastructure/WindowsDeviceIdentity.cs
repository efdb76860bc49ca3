using System;
using System.IO;
using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Default <see cref="IDeviceIdentity"/>. The device UUID is created once and kept in the app data
/// folder, so every run of the client on this device reports the same id.
/// </summary>
internal sealed class WindowsDeviceIdentity : IDeviceIdentity
{
    private const string DeviceIdFileName = ".device_id";

    private readonly string _filePath;
    private readonly ILogger? _logger;
    private readonly object _gate = new();
    private volatile string? _cached;

    public WindowsDeviceIdentity(IAppDataPaths appDataPaths, ILogger? logger = null)
    {
        _filePath = Path.Combine(appDataPaths.AppDataFolder, DeviceIdFileName);
        _logger = logger;
    }

    public string GetDeviceUUID()
    {
        if (_cached != null)
        {
            return _cached;
        }

        lock (_gate)
        {
            return _cached ??= ReadOrCreate();
        }
    }

    private string ReadOrCreate()
    {
        try
        {
            if (File.Exists(_filePath))
            {
                var stored = File.ReadAllText(_filePath).Trim();
                if (Guid.TryParse(stored, out _))
                {
                    return stored;
                }

                _logger?.Warning("[WindowsDeviceIdentity] Stored device id is malformed; regenerating.");
            }
        }
        catch (Exception ex)
        {
            _logger?.Warning("[WindowsDeviceIdentity] Failed to read device id file: {Error}", ex.Message);
        }

        var id = Guid.NewGuid().ToString();
        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            File.WriteAllText(_filePath, id);
        }
        catch (Exception ex)
        {
            _logger?.Warning("[WindowsDeviceIdentity] Failed to persist device id file: {Error}", ex.Message);
        }

        return id;
    }
}
