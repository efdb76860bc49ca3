/*
 * Models one form question: its text with optional helper strings, the expected answer shape, and
 * flags for personal data and custom or approved status.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

using System.Text.Json.Serialization;

public sealed record class Question
{
    [JsonPropertyName("questionText")]
    required public string QuestionText { get; init; } = string.Empty;

    [JsonPropertyName("questionDescription")]
    public string? QuestionDescription { get; init; }

    [JsonPropertyName("questionHint")]
    public string? QuestionHint { get; init; }

    [JsonPropertyName("questionPlaceholder")]
    public string? QuestionPlaceholder { get; init; }

    /// <summary>
    /// Typed as the base Response, so it can hold RadioResponse or MultiSelectResponse; with no
    /// default it must always be set.
    /// </summary>
    [JsonPropertyName("response")]
    required public Response Response { get; init; }

    /// <summary>
    /// Required despite the false default, so the JSON must state the flag.
    /// </summary>
    [JsonPropertyName("pii")]
    required public bool Pii { get; init; } = false;

    /// <summary>
    /// Nullable, so an absent flag stays null rather than false.
    /// </summary>
    [JsonPropertyName("isCustom")]
    public bool? IsCustom { get; init; }

    [JsonPropertyName("isApproved")]
    public bool? IsApproved { get; init; }

    [JsonPropertyName("questionId")]
    public string? QuestionId { get; init; }
}
