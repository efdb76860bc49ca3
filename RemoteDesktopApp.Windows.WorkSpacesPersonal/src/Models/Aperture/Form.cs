/*
 * Form payload carrying identity fields (category, name, version), optional locale and navigation
 * id, the answered questions and optional metadata. Strings default to empty and CustomerResponses
 * to an empty list, so those properties are never null when left unset.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture
{
    public sealed record Form
    {
        [JsonPropertyName("category")]
        public string Category { get; init; } = string.Empty;

        [JsonPropertyName("name")]
        public string Name { get; init; } = string.Empty;

        [JsonPropertyName("version")]
        public string Version { get; init; } = string.Empty;

        [JsonPropertyName("locale")]
        public string? Locale { get; init; }

        [JsonPropertyName("navId")]
        public string? NavId { get; init; }

        [JsonPropertyName("customerResponses")]
        public IReadOnlyList<CustomerResponse> CustomerResponses { get; init; } = new List<CustomerResponse>();

        /// <summary>
        /// Unlike CustomerResponses, this list has no default and stays null when absent.
        /// </summary>
        [JsonPropertyName("metadataList")]
        public IReadOnlyList<Metadata>? MetadataList { get; init; }
    }
}
