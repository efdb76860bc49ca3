/*
 * Models a form template as it appears in JSON: the identifying category, name and version,
 * optional display texts, an ordered list of questions, and optional metadata entries, each
 * property bound to an explicit camelCase JSON name.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

using System.Collections.Generic;
using System.Text.Json.Serialization;

public sealed record class FormTemplate
{
    /// <summary>
    /// Because the property is required, System.Text.Json rejects JSON that lacks it, and object
    /// initializers must set it; the empty-string default is always replaced.
    /// </summary>
    [JsonPropertyName("category")]
    required public string Category { get; init; } = string.Empty;

    [JsonPropertyName("name")]
    required public string Name { get; init; } = string.Empty;

    [JsonPropertyName("version")]
    required public string Version { get; init; } = string.Empty;

    [JsonPropertyName("locale")]
    public string? Locale { get; init; }

    [JsonPropertyName("description")]
    public string? Description { get; init; }

    [JsonPropertyName("title")]
    public string? Title { get; init; }

    [JsonPropertyName("greeting")]
    public string? Greeting { get; init; }

    [JsonPropertyName("successMessage")]
    public string? SuccessMessage { get; init; }

    /// <summary>
    /// Record equality compares this list by reference, so two templates holding equal questions in
    /// separate lists are unequal.
    /// </summary>
    [JsonPropertyName("questions")]
    required public IReadOnlyList<Question> Questions { get; init; } = new List<Question>();

    [JsonPropertyName("metadataList")]
    public IReadOnlyList<Metadata>? MetadataList { get; init; }
}
