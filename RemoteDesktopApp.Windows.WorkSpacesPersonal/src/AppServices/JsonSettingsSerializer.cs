/*
 * Converts a SettingsModel to indented camelCase JSON and back using two fixed option sets.
 * Writing applies FullscreenModeJsonConverter and camelCase enum strings. Reading uses the same
 * converters but matches property names case-insensitively. Deserialize returns null for blank or
 * malformed JSON instead of throwing.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
/// JSON serializer/deserializer for settings using System.Text.Json.
///
/// Configuration:
/// - WriteIndented = true (human-readable output)
/// - PropertyNamingPolicy = CamelCase (JSON keys use camelCase)
/// - Converters: FullscreenModeJsonConverter, JsonStringEnumConverter (camelCase)
/// </summary>
public class JsonSettingsSerializer : ISettingsSerializer
{
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters =
        {
            new FullscreenModeJsonConverter(),
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase)
        },
        DefaultIgnoreCondition = JsonIgnoreCondition.Never
    };

    /// <summary>
    /// Case-insensitive matching lets keys written in another casing still bind, while writing
    /// always emits camelCase.
    /// </summary>
    private static readonly JsonSerializerOptions DeserializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters =
        {
            new FullscreenModeJsonConverter(),
            new JsonStringEnumConverter(JsonNamingPolicy.CamelCase)
        },
        PropertyNameCaseInsensitive = true
    };

    /// <inheritdoc/>
    public string Serialize(SettingsModel model)
    {
        ThrowIf.Argument.IsNull(model, nameof(model));

        return JsonSerializer.Serialize(model, SerializerOptions);
    }

    /// <inheritdoc/>
    public SettingsModel? Deserialize(string json)
    {
        // Null, empty or whitespace-only text is treated as no settings and never reaches the
        // parser.
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<SettingsModel>(json, DeserializerOptions);
        }
        catch (JsonException)
        {
            // Only JsonException is turned into null; any other exception type reaches the caller.
            return null;
        }
    }
}
