/*
 * Holds one key/value entry of a form template, with an optional flag for personal data.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

using System.Text.Json.Serialization;

public sealed record class Metadata
{
    [JsonPropertyName("key")]
    required public string Key { get; init; } = string.Empty;

    /// <summary>
    /// When null, this and Pii are left out of written JSON rather than written as null.
    /// </summary>
    [JsonPropertyName("value")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Value { get; init; }

    [JsonPropertyName("pii")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Pii { get; init; }
}
