namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

using System.IO;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Reads/writes <see cref="SettingsModel"/> to a single JSON file on the user profile.
/// Each mutating call schedules a short delay that is cancelled if another mutation
/// happens inside that window, so a burst of quick changes collapses to one disk write.
/// </summary>
public class SettingsService : ISettingsService
{
    /// <summary>
    /// Current schema version.
    /// </summary>
    private const int CurrentSchemaVersion = 3;

    /// <summary>
    /// Each SaveAsync waits this long and gives way to any later call made meanwhile.
    /// </summary>
    private static readonly TimeSpan DebounceDelay = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);
    /// <summary>
    /// Three attempts in total, with waits of 50 ms and then 100 ms between them.
    /// </summary>
    private const int MaxRetries = 3;

    private readonly string _filePath;
    private readonly ISettingsSerializer _serializer;
    private readonly ILogger _logger;
    private readonly IMessenger _messenger;
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    /// <summary>
    /// Swapped atomically so that only the newest pending save ever reaches the write.
    /// </summary>
    private CancellationTokenSource _debounceCts;

    /// <summary>
    /// Last value of <see cref="SettingsModel.AutoLogUpload"/> that has actually been
    /// persisted to disk. Compared against the current value in
    /// <see cref="WriteSettingsToDiskAsync"/> to decide whether to broadcast
    /// <see cref="AutoLogUploadChangedMessage"/>.
    /// </summary>
    private bool _savedAutoLogUpload = new SettingsModel().AutoLogUpload;

    public SettingsModel Settings { get; private set; } = new SettingsModel();

    public SettingsService(
        ISettingsSerializer serializer,
        ILogger logger,
        IMessenger messenger)
        : this(serializer, logger, messenger, DefaultFilePath())
    {
    }

    /// <summary>
    /// Internal constructor so tests can inject an isolated file path.
    /// </summary>
    internal SettingsService(
        ISettingsSerializer serializer,
        ILogger logger,
        IMessenger messenger,
        string filePath)
    {
        ThrowIf.Argument.IsNull(serializer, nameof(serializer));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(messenger, nameof(messenger));
        ThrowIf.Argument.IsNull(filePath, nameof(filePath));

        _serializer = serializer;
        _logger = logger;
        _messenger = messenger;
        _filePath = filePath;

        // Loading can itself write back to disk, through migration or proxy clean-up, during
        // construction.
        LoadFromDisk();
    }

    private void LoadFromDisk()
    {
        if (!File.Exists(_filePath))
        {
            _logger.Info("[SettingsService] No settings file found, using defaults.");
            Settings = new SettingsModel();
            // Every load path resets the saved flag so the next write compares against the state
            // actually loaded.
            _savedAutoLogUpload = Settings.AutoLogUpload;
            return;
        }

        try
        {
            var json = File.ReadAllText(_filePath);
            var loaded = _serializer.Deserialize(json);
            if (loaded != null)
            {
                Settings = loaded;
                _savedAutoLogUpload = Settings.AutoLogUpload;
                _logger.Info("[SettingsService] Settings loaded successfully.");
                // Migration runs before sanitizing, so a file that needs both is written twice.
                MigrateLoadedSettings();
                SanitizeProxySettings();
            }
            else
            {
                _logger.Error("[SettingsService] Settings file was corrupted, falling back to defaults.");
                Settings = new SettingsModel();
                _savedAutoLogUpload = Settings.AutoLogUpload;
            }
        }
        catch (Exception ex)
        {
            _logger.Error("[SettingsService] Failed to read settings file: {Message}", ex.Message);
            Settings = new SettingsModel();
            _savedAutoLogUpload = Settings.AutoLogUpload;
        }
    }

    /// <summary>
    /// Async shim around <see cref="LoadFromDisk"/>. The service constructor already loads
    /// synchronously.
    /// </summary>
    public Task LoadAsync()
    {
        LoadFromDisk();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Applies deferred settings migrations and persists the bumped schema version.
    /// </summary>
    /// <remarks>
    /// Older schemas are never downgraded. If a future app reads a newer schema than
    /// <see cref="CurrentSchemaVersion"/>, this method leaves the version untouched so a
    /// subsequent downgrade can be detected downstream.
    /// </remarks>
    private void MigrateLoadedSettings()
    {
        // A missing version reads as 0, meaning the oldest schema.
        var version = Settings.Version ?? 0;
        if (version >= CurrentSchemaVersion)
        {
            return;
        }

        // Any older schema retires the legacy 'maximize' fullscreen mode.
        bool migratedMaximize = false;
        if (version < CurrentSchemaVersion)
        {
            migratedMaximize = true;
            _logger.Info("[SettingsService] Migration v3: retired legacy 'maximize' fullscreen mode.");
        }

        Settings.Version = CurrentSchemaVersion;
        // Writes synchronously, since the async path would broadcast messages during construction.
        WriteToDisk();

        if (migratedMaximize)
        {
            _logger.Info("[SettingsService] Settings migrated to schema version {Version}.", CurrentSchemaVersion);
        }
    }

    /// <summary>
    /// Synchronous direct write used by the constructor (avoids fire-and-forget while
    /// we are still loading). Not exposed publicly.
    /// </summary>
    private void WriteToDisk()
    {
        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var json = _serializer.Serialize(Settings);
            // Unlike the async path there is no lock and no retry. A failure is only logged.
            File.WriteAllText(_filePath, json);
        }
        catch (Exception ex)
        {
            _logger.Error("[SettingsService] Failed to persist migrated settings: {Message}", ex.Message);
        }
    }

    public async Task SaveAsync()
    {
        var cts = new CancellationTokenSource();
        // Any earlier pending save is cancelled, so a burst of calls ends in one write after the
        // last call.
        var previousCts = Interlocked.Exchange(ref _debounceCts, cts);
        previousCts?.Cancel();
        previousCts?.Dispose();

        try
        {
            // ConfigureAwait(false) lets the write run on a pool thread, so Settings may be read
            // off the UI thread.
            await Task.Delay(DebounceDelay, cts.Token).ConfigureAwait(false);
        }
        catch (TaskCanceledException)
        {
            // A newer mutation arrived inside the debounce window; let it win.
            return;
        }

        await WriteSettingsToDiskAsync().ConfigureAwait(false);
    }

    public async Task FlushAsync()
    {
        // Cancels any pending debounced save and writes right away. The cancelled save returns
        // without writing.
        var cts = Interlocked.Exchange(ref _debounceCts, null);
        cts?.Cancel();
        cts?.Dispose();

        await WriteSettingsToDiskAsync().ConfigureAwait(false);
    }

    private async Task WriteSettingsToDiskAsync()
    {
        // Snapshot & compare so we only broadcast AutoLogUploadChangedMessage when the
        // field actually changed between one persisted write and the next.
        var previousAutoLogUpload = _savedAutoLogUpload;
        // Both values are taken before the lock wait, so a change made during the wait is written
        // but compared on the next write.
        var newAutoLogUpload = Settings.AutoLogUpload;

        await _writeLock.WaitAsync().ConfigureAwait(false);
        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Serialized once outside the retry loop, so every attempt writes the same content.
            var json = _serializer.Serialize(Settings);

            for (int attempt = 1; attempt <= MaxRetries; attempt++)
            {
                try
                {
                    await File.WriteAllTextAsync(_filePath, json).ConfigureAwait(false);
                    break;
                }
                catch (IOException) when (attempt < MaxRetries)
                {
                    await Task.Delay(RetryDelay * attempt).ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.Error("[SettingsService] Failed to save settings: {Message}", ex.Message);
            // On failure the saved flag stays unchanged and no message is sent.
            return;
        }
        finally
        {
            _writeLock.Release();
        }

        // Only reach here on a successful write. Broadcast only if the flag actually
        // flipped, so subscribers don't spin on every unrelated setting change.
        _savedAutoLogUpload = newAutoLogUpload;
        if (newAutoLogUpload != previousAutoLogUpload)
        {
            try
            {
                // Subscribers run synchronously on this thread, which may be a pool thread after
                // ConfigureAwait(false).
                _messenger.Send(new AutoLogUploadChangedMessage
                {
                    Enabled = newAutoLogUpload
                });
            }
            catch (Exception ex)
            {
                _logger.Error("[SettingsService] AutoLogUploadChangedMessage subscriber threw: {Message}", ex.Message);
            }
        }
    }

    private static string DefaultFilePath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(
            Path.Combine(appData, "Amazon Web Services", "Amazon WorkSpaces"),
            "UserSettings.WorkSpacesPersonal.json");
    }

    /// <summary>
    /// Lightweight peek at the persisted settings file that only extracts the
    /// <c>Locale</c> field, without deserializing the whole model. Unlike
    /// <see cref="LoadAsync"/>, this does NOT trigger <see cref="MigrateLoadedSettings"/>
    /// nor <see cref="SanitizeProxySettings"/> — it is safe to call this any time
    /// without mutating the on-disk state.
    /// </summary>
    /// <remarks>
    /// Returns <c>null</c> when the file does not exist, is unreadable, lacks the
    /// field, or otherwise cannot be parsed — the caller should treat null as "use
    /// OS locale" and not as an error.
    /// </remarks>
    public static string TryPeekLocale()
    {
        try
        {
            // Always reads the default path, even when the instance was built with another path.
            var filePath = DefaultFilePath();
            if (!File.Exists(filePath))
            {
                return null;
            }

            var json = File.ReadAllText(filePath);
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            foreach (var prop in doc.RootElement.EnumerateObject())
            {
                // Matches the property name without regard to case. The first match decides, even
                // when its value is not a string.
                if (!string.Equals(prop.Name, nameof(SettingsModel.Locale), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (prop.Value.ValueKind != System.Text.Json.JsonValueKind.String)
                {
                    return null;
                }

                var value = prop.Value.GetString();
                // A blank value counts as absent.
                return string.IsNullOrWhiteSpace(value) ? null : value;
            }
        }
        catch (Exception)
        {
            // Best-effort peek only — never throw into the caller's path.
        }

        return null;
    }

    public EUCRemoteDesktopLib.Models.ProxySettings GetConnectionSettings()
    {
        var settings = Settings;
        return new EUCRemoteDesktopLib.Models.ProxySettings
        {
            ProxyType = settings.ProxyMode switch
            {
                ProxyMode.None => EUCRemoteDesktopLib.Models.ProxyType.NoProxy,
                ProxyMode.Custom => EUCRemoteDesktopLib.Models.ProxyType.CustomProxy,
                _ => EUCRemoteDesktopLib.Models.ProxyType.SystemProxy
            },
            ProxyAddress = settings.CustomProxyAddress,
            ProxyPort = settings.CustomProxyPort,
            UseTCPOnlyForWSP = settings.UseTcpOnly,
            UseProxyForWSPTCP = settings.UseProxyForTcp,
            UseDualStackIPv6 = settings.UseDualStackIPv6
        };
    }

    /// <summary>
    /// Recover from a known-bad on-disk state where <c>ProxyMode == Custom</c> but the
    /// saved <c>CustomProxyAddress</c> / <c>CustomProxyPort</c> are empty, which would
    /// otherwise crash when building the web proxy on every launch before the user has
    /// any chance to fix it via the Setting dialog.
    /// </summary>
    private void SanitizeProxySettings()
    {
        if (Settings.ProxyMode != ProxyMode.Custom)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(Settings.CustomProxyAddress)
            && !string.IsNullOrWhiteSpace(Settings.CustomProxyPort))
        {
            return;
        }

        _logger.Warning(
            "[SettingsService] Persisted custom proxy has empty address/port (Address='{Address}', Port='{Port}') — reverting to None to avoid WebProxy crash.",
            Settings.CustomProxyAddress,
            Settings.CustomProxyPort);

        // Proxy-over-TCP is turned off as well, so no TCP path is left expecting the custom proxy.
        Settings.ProxyMode = ProxyMode.None;
        Settings.UseProxyForTcp = false;
        Settings.CustomProxyAddress = string.Empty;
        Settings.CustomProxyPort = string.Empty;
        // Written at once so a restart reads the repaired values even if nothing else saves.
        WriteToDisk();
    }
}
