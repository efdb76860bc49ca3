/*
 * Models a single-choice answer: the required options and at most one provided value.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record class RadioResponse : Response
{
    [JsonPropertyName("options")]
    required public IReadOnlyList<Option> Options { get; init; } = new List<Option>();

    /// <summary>
    /// A single string, unlike MultiSelectResponse's list; null when the JSON omits it.
    /// </summary>
    [JsonPropertyName("providedValue")]
    public string? ProvidedValue { get; init; }
}
