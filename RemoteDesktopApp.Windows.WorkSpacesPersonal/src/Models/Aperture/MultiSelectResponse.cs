/*
 * Models a multi-select answer: the required list of options plus the values provided, if any.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record class MultiSelectResponse : Response
{
    [JsonPropertyName("options")]
    required public IReadOnlyList<Option> Options { get; init; } = new List<Option>();

    /// <summary>
    /// Null when the JSON has no such property; an empty list is a distinct state.
    /// </summary>
    [JsonPropertyName("providedValues")]
    public IReadOnlyList<string>? ProvidedValues { get; init; }
}
