/*
 * Pairs a label with a value; System.Text.Json requires both to be present.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

using System.Text.Json.Serialization;

public sealed record class Option
{
    [JsonPropertyName("label")]
    required public string Label { get; init; } = string.Empty;

    [JsonPropertyName("value")]
    required public string Value { get; init; } = string.Empty;
}
