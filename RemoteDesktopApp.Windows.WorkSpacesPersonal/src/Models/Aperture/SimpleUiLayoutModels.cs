using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

/// <summary>
/// Models matching the structure returned by Aperture configuration endpoints.
/// Used to parse SimpleUiLayout for Self-Service Pool sign-in configuration.
/// </summary>

[JsonPolymorphic(TypeDiscriminatorPropertyName = "responseType")]
[JsonDerivedType(typeof(TextResponse), "text")]
[JsonDerivedType(typeof(TextAreaResponse), "textArea")]
[JsonDerivedType(typeof(SelectResponse), "select")]
[JsonDerivedType(typeof(MultiSelectResponse), "multiSelect")]
[JsonDerivedType(typeof(RadioResponse), "radio")]
[JsonDerivedType(typeof(CheckBoxResponse), "checkbox")]
[JsonDerivedType(typeof(RatingResponse), "rating")]
[JsonDerivedType(typeof(FileUploadResponse), "fileUpload")]
public abstract record Response
{
    /// <summary>
    /// Indicates whether response to this question is required.
    /// </summary>
    [JsonPropertyName("required")]
    public bool IsRequired { get; init; }
}

/// <summary>
/// Polymorphic response models; the responseType discriminator picks the derived record. A
/// MinLength that is omitted stays 0, so only IsRequired forces non-empty input.
/// </summary>
public sealed record TextResponse : Response
{
    /// <summary>
    /// Minimum number of characters for the given response.
    /// </summary>
    [JsonPropertyName("minLength")]
    public int MinLength { get; init; }

    /// <summary>
    /// Maximum number of characters for the given response.
    /// </summary>
    [JsonPropertyName("maxLength")]
    public int MaxLength { get; init; } = 100;

    /// <summary>
    /// Whether the response to this question is hard-coded.
    /// </summary>
    [JsonPropertyName("providedValue")]
    public string? ProvidedValue { get; init; }
}

/// <summary>
/// Same shape as TextResponse, but an omitted maxLength defaults to 1000 rather than 100, so a JSON
/// default of one type does not carry over to the other.
/// </summary>
public sealed record TextAreaResponse : Response
{
    /// <summary>
    /// Minimum number of characters for the given response.
    /// </summary>
    [JsonPropertyName("minLength")]
    public int MinLength { get; init; }

    /// <summary>
    /// Maximum number of characters for the given response.
    /// </summary>
    [JsonPropertyName("maxLength")]
    public int MaxLength { get; init; } = 1000;

    /// <summary>
    /// Whether the response to this question is hard-coded.
    /// </summary>
    [JsonPropertyName("providedValue")]
    public string? ProvidedValue { get; init; }
}

/// <summary>
/// ProvidedValue is a string even though it names an option index, so callers must parse it before
/// indexing Options. Options is never null when the key is omitted.
/// </summary>
public sealed record SelectResponse : Response
{
    /// <summary>
    /// List of options to select in the dropdown.
    /// </summary>
    [JsonPropertyName("options")]
    public IReadOnlyList<Option> Options { get; init; } = new List<Option>();

    /// <summary>
    /// The option index hard-coded for the question response.
    /// </summary>
    [JsonPropertyName("providedValue")]
    public string? ProvidedValue { get; init; }
}

/// <summary>
/// ProvidedValues stays null when absent, unlike the label lists, which default to empty; a check
/// for hard-coded values must test for null, not for Count.
/// </summary>
public sealed record RatingResponse : Response
{
    /// <summary>
    /// Label for each row.
    /// </summary>
    [JsonPropertyName("rowLabels")]
    public IReadOnlyList<string> RowLabels { get; init; } = new List<string>();

    /// <summary>
    /// Labels for each column value, ordered to match value indexes.
    /// </summary>
    [JsonPropertyName("columnLabels")]
    public IReadOnlyList<string> ColumnLabels { get; init; } = new List<string>();

    /// <summary>
    /// List of values hard-coded for each question.
    /// </summary>
    [JsonPropertyName("providedValues")]
    public IReadOnlyList<string>? ProvidedValues { get; init; }
}
