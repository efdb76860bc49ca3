/*
 * One answered question: its text, its typed response and a PII flag; Response is nullable, and
 * the submission converter rejects a null one.
 */
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture
{
    public sealed record CustomerResponse
    {
        [JsonPropertyName("question")]
        public string Question { get; init; } = string.Empty;

        [JsonPropertyName("response")]
        public Response? Response { get; init; }

        [JsonPropertyName("pii")]
        public bool Pii { get; init; }
    }
}
