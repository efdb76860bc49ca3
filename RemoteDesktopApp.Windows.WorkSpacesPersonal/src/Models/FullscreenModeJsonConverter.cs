/*
 * Reads and writes FullscreenMode as JSON strings, mapping the older "maximize" value and any
 * unreadable input to FullscreenCurrentDisplay, so stored settings always load to some valid mode.
 * Writing emits the enum name with only its first letter lowercased.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    /// <summary>
    /// JSON converter for FullscreenMode that accepts both legacy values ("maximize")
    /// and the new camelCase values ("fullscreenCurrentDisplay", "fullscreenAllDisplays").
    /// </summary>
    public sealed class FullscreenModeJsonConverter : JsonConverter<FullscreenMode>
    {
        private const string LegacyMaximizeValue = "maximize";

        public override FullscreenMode Read(
            ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A non-string token such as a number or null returns the default without reading a
            // value, so an enum stored as an integer is not honoured.
            if (reader.TokenType != JsonTokenType.String)
            {
                return FullscreenMode.FullscreenCurrentDisplay;
            }

            var value = reader.GetString();

            if (string.Equals(value, LegacyMaximizeValue, StringComparison.OrdinalIgnoreCase))
            {
                return FullscreenMode.FullscreenCurrentDisplay;
            }

            // Matching ignores case, so "FULLSCREENALLDISPLAYS" and the camelCase form both parse.
            // Enum.TryParse also accepts numeric strings such as "1". Unknown names fall through
            // to the default below.
            if (Enum.TryParse<FullscreenMode>(value, ignoreCase: true, out var result))
            {
                return result;
            }

            return FullscreenMode.FullscreenCurrentDisplay;
        }

        public override void Write(
            Utf8JsonWriter writer, FullscreenMode value, JsonSerializerOptions options)
        {
            var name = value.ToString();
            // "FullscreenCurrentDisplay" -> "fullscreenCurrentDisplay"
            writer.WriteStringValue(char.ToLowerInvariant(name[0]) + name[1..]);
        }
    }
}
