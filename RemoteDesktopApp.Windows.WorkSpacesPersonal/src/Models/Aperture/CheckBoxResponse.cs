/*
 * Checkbox answer holding the chosen values; the list defaults to empty, and the converter writes
 * it as "responseValue".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture
{
    public sealed record CheckBoxResponse : Response
    {
        [JsonPropertyName("providedValues")]
        public IReadOnlyList<string> ProvidedValues { get; init; } = new List<string>();
    }
}
