using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using Amazon.CalmeNix;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// Reads and writes the <c>UseNewUI</c> launcher feature flag from %LOCALAPPDATA%\Amazon Web Services\Amazon WorkSpaces\LauncherPreference.json.
///
/// <para>
/// The file is a flat JSON object; this class owns the <c>UseNewUI</c> key only and
/// preserves every other key on Set.
/// </para>
///
/// <para>
/// <b>Thread-safety:</b> the class is stateless beyond its constructor fields
/// (<c>_preferenceFilePath</c>, <c>_logger</c>). Each SetUseNewUI() call performs an
/// independent read-modify-write cycle and the final file contents reflect the last
/// writer's value. If two concurrent writers race, the last to call
/// ReadOrCreatePreferenceObject and then WriteAllText wins.
/// </para>
/// </summary>
public class LauncherPreferenceService : ILauncherPreferenceService
{
    private const string UseNewUiPropertyName = "UseNewUI";

    private static readonly JsonSerializerOptions WriteOptions = new() { WriteIndented = true };

    private readonly string _preferenceFilePath;
    private readonly ILogger _logger;

    // Bound on how much we'll read into memory for the preference file. A legit
    // file is < 100 bytes; 4 KiB is generous with plenty of room for additional
    // keys if we ever grow. Anything larger is corrupt or adversarial  bail
    // out rather than allocate an unbounded buffer.
    private const long MaxPreferenceFileBytes = 4 * 1024;

    public LauncherPreferenceService(ILogger logger)
        : this(logger, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Amazon Web Services", "Amazon WorkSpaces", "LauncherPreference.json"))
    {
    }

    internal LauncherPreferenceService(ILogger logger, string preferenceFilePath)
    {
        _logger = logger;
        _preferenceFilePath = preferenceFilePath;
    }

    /// <inheritdoc />
    public bool GetUseNewUI() => TryGetUseNewUI(out var v) && v;

    /// <inheritdoc />
    public bool TryGetUseNewUI(out bool useNewUi)
    {
        // Out value is false on every failure path, so GetUseNewUI reads a missing, oversized,
        // malformed or non-boolean value as false.
        useNewUi = false;

        try
        {
            if (!File.Exists(_preferenceFilePath))
            {
                return false;
            }

            var fileInfo = new FileInfo(_preferenceFilePath);
            // Checked before ReadAllText so an oversized file is never loaded into memory.
            if (fileInfo.Length > MaxPreferenceFileBytes)
            {
                _logger.Warning(
                    "LauncherPreference.json exceeds {Max} bytes ({Actual}); ignoring.",
                    MaxPreferenceFileBytes,
                    fileInfo.Length);
                return false;
            }

            var raw = File.ReadAllText(_preferenceFilePath);
            using var doc = JsonDocument.Parse(raw);
            // A missing key returns false ("not set"), distinct from a stored false, which returns
            // true with useNewUi false.
            if (doc.RootElement.TryGetProperty(UseNewUiPropertyName, out var element))
            {
                // GetBoolean throws for strings or numbers such as "true" or 1; the catch below
                // turns that into "not set".
                useNewUi = element.GetBoolean();
                return true;
            }

            return false;
        }
        catch (Exception ex)
        {
            _logger.Warning("Failed to read LauncherPreference.json: {Message}", ex.Message);
            return false;
        }
    }

    /// <inheritdoc />
    public bool SetUseNewUI(bool value)
    {
        try
        {
            var dir = Path.GetDirectoryName(_preferenceFilePath);
            // An empty directory means a bare file name relative to the working directory, which
            // needs no directory creation.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Reading back the whole object keeps any other keys; only UseNewUI is overwritten.
            var existing = ReadOrCreatePreferenceObject();
            existing[UseNewUiPropertyName] = value;

            File.WriteAllText(_preferenceFilePath, existing.ToJsonString(WriteOptions));

            _logger.Info("[LauncherPreference] Flipped useNewUI={Value}", value);
            return true;
        }
        catch (Exception ex)
        {
            _logger.Error("[LauncherPreference] WriteFailed exception={ExceptionType} message={Message}", ex.GetType().Name, ex.Message);
            return false;
        }
    }

    private JsonObject ReadOrCreatePreferenceObject()
    {
        try
        {
            if (!File.Exists(_preferenceFilePath))
            {
                return new JsonObject();
            }

            // Size guard before allocating the content string  an adversarially
            // large file would otherwise balloon memory. A legit file is well
            // under 4 KiB.
            var fileInfo = new FileInfo(_preferenceFilePath);
            // An empty or oversized file is replaced rather than parsed, so its other keys are
            // lost on the next write.
            if (fileInfo.Length == 0 || fileInfo.Length > MaxPreferenceFileBytes)
            {
                return new JsonObject();
            }

            var existing = File.ReadAllText(_preferenceFilePath);
            if (string.IsNullOrWhiteSpace(existing))
            {
                return new JsonObject();
            }

            // A root that is valid JSON but not an object, such as an array or literal, is also
            // replaced by an empty object.
            return JsonNode.Parse(existing) as JsonObject ?? new JsonObject();
        }
        catch (Exception ex)
        {
            // Swallowed so a corrupt file never blocks SetUseNewUI; the write then replaces the
            // file with only the UseNewUI key.
            _logger.Warning("LauncherPreference.json unreadable during read-modify-write; starting fresh: {Message}", ex.Message);
            return new JsonObject();
        }
    }
}
