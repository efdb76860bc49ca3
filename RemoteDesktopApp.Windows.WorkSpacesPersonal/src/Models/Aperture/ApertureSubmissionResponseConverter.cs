/*
 * Turns a CustomerResponse into JSON for a form submission and cannot read one back. Write emits
 * "question" and "pii", then hands the response to WriteResponse, which writes it as a nested
 * object under the "response" key. WriteResponse picks the discriminator and value shape from the
 * response's runtime type, and WriteArray writes each string list. Rating answers pass through
 * ApertureRatingIndex, which turns each selected value into a 1-based column number and drops
 * values it cannot match.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture
{
    // Write-only converter that serializes CustomerResponse for a form submission.
    //
    // Each Response is written as a flat object next to "question"/"pii", discriminated by "responseType".
    //
    // Runtime type per form question:
    //   rating       -> "rating"  (rowLabels + responseValue as 1-based column numbers)
    //   select/radio/text/textArea -> "select"/"radio"/"text"/"textArea" ("responseValue")
    //   multiSelect  -> "multiSelect" ("responseValue")
    //   checkbox     -> "checkbox" ("responseValue")
    //   anything else, such as fileUpload -> serialize throws
    internal sealed class ApertureSubmissionResponseConverter : JsonConverter<CustomerResponse>
    {
        /// <summary>
        /// These names are shared by Write and WriteResponse, so changing one changes the wire
        /// format for every response type.
        /// </summary>
        private const string QuestionProperty = "question";
        private const string PiiProperty = "pii";
        private const string ResponseProperty = "response";
        private const string DiscriminatorProperty = "responseType";
        private const string ResponseValueProperty = "responseValue";
        private const string RowLabelsProperty = "rowLabels";

        /// <summary>
        /// Always throws NotSupportedException, so any deserialization of CustomerResponse that
        /// uses this converter fails.
        /// </summary>
        public override CustomerResponse? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            throw new NotSupportedException(
                "ApertureSubmissionResponseConverter is write-only and submission-only. Nothing deserializes "
                + "CustomerResponse; form templates use the attribute-driven polymorphism on Response.");
        }

        public override void Write(Utf8JsonWriter writer, CustomerResponse value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(QuestionProperty, value.Question);
            writer.WriteBoolean(PiiProperty, value.Pii);
            // Only the property name is written here; WriteResponse opens and closes the nested
            // object itself.
            writer.WritePropertyName(ResponseProperty);
            WriteResponse(writer, value.Response);
            writer.WriteEndObject();
        }

        private static void WriteResponse(Utf8JsonWriter writer, Response? value)
        {
            writer.WriteStartObject();
            // Type patterns are tried top to bottom, and the first case the runtime type matches
            // decides the discriminator and value shape.
            switch (value)
            {
                case MultiSelectResponse multiSelect:
                    writer.WriteString(DiscriminatorProperty, "multiSelect");
                    WriteArray(writer, ResponseValueProperty, multiSelect.ProvidedValues);
                    break;
                case CheckBoxResponse checkBox:
                    writer.WriteString(DiscriminatorProperty, "checkbox");
                    WriteArray(writer, ResponseValueProperty, checkBox.ProvidedValues);
                    break;
                case RatingResponse rating:
                    writer.WriteString(DiscriminatorProperty, "rating");
                    WriteArray(writer, RowLabelsProperty, rating.RowLabels);
                    // Example: ProvidedValues ["Good"] with ColumnLabels ["Poor","Good","Great"]
                    // gives ["2"]. A value of "5" against three columns matches neither as an
                    // index nor as a label, so it is dropped. If nothing matches, an empty array
                    // is written.
                    WriteArray(writer, ResponseValueProperty, ApertureRatingIndex.ToColumnIndexValues(rating.ProvidedValues, rating.ColumnLabels));
                    break;
                case SelectResponse select:
                    writer.WriteString(DiscriminatorProperty, "select");
                    writer.WriteString(ResponseValueProperty, select.ProvidedValue);
                    break;
                case RadioResponse radio:
                    writer.WriteString(DiscriminatorProperty, "radio");
                    writer.WriteString(ResponseValueProperty, radio.ProvidedValue);
                    break;
                case TextAreaResponse textArea:
                    writer.WriteString(DiscriminatorProperty, "textArea");
                    writer.WriteString(ResponseValueProperty, textArea.ProvidedValue);
                    break;
                case TextResponse text:
                    writer.WriteString(DiscriminatorProperty, "text");
                    writer.WriteString(ResponseValueProperty, text.ProvidedValue);
                    break;
                // A null Response also ends up here, with an empty type name in the message; the
                // opening brace of the response object has already been written when this throws.
                default:
                    throw new JsonException(
                        $"Unsupported Aperture response runtime type '{value?.GetType().Name}' on submit. "
                        + "fileUpload is not supported for non-console clients.");
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// A null list still writes an empty array, so the property is always present in the
        /// output.
        /// </summary>
        private static void WriteArray(Utf8JsonWriter writer, string propertyName, IReadOnlyList<string>? values)
        {
            writer.WriteStartArray(propertyName);
            if (values != null)
            {
                foreach (var v in values)
                {
                    writer.WriteStringValue(v);
                }
            }
            writer.WriteEndArray();
        }
    }
}
