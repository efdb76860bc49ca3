/*
 * Models the action part of a perform-resource-action request: an action type, client input and
 * user input. ClientInput goes through a custom converter. On read, it returns a
 * WsBrokerActionClientInputV2 when a V2-only field is present and the base type otherwise. On
 * write, it emits whatever runtime type is stored.
 */
#nullable enable
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerAction
    {
        public string ActionType { get; set; }

        [JsonConverter(typeof(WsBrokerActionClientInputConverter))]
        public WsBrokerActionClientInput ActionClientInput { get; set; }

        public WsBrokerActionUserInput ActionUserInput { get; set; }
    }

    internal class WsBrokerActionClientInput
    {
        public string ClientIp { get; set; }
        public string ClientMacAddress { get; set; }
        public string Timezone { get; set; }
    }
    
    internal class WsBrokerActionClientInputV2 : WsBrokerActionClientInput
    {
        public string ClientVersion { get; set; }
        public string ClientFingerPrint { get; set; }
        public string ClientModel { get; set; }
    }

    internal class WsBrokerActionUserInput
    {
        public string Protocol { get; set; }
    }

    internal class WsBrokerActionClientInputConverter : JsonConverter<WsBrokerActionClientInput>
    {
        public override WsBrokerActionClientInput Read(ref Utf8JsonReader reader, Type typeToConvert,
            JsonSerializerOptions options)
        {
            using (var jsonDoc = JsonDocument.ParseValue(ref reader))
            {
                var root = jsonDoc.RootElement;

                // Only the presence of the property is tested, not its value. For example,
                // {"ClientFingerPrint":null} still yields V2, while {"ClientIp":"x"} alone yields
                // the base type. The name match is case-sensitive.
                if (root.TryGetProperty("ClientVersion", out var clientVersion) ||
                    root.TryGetProperty("ClientFingerPrint", out var clientFingerPrint))
                {
                    return JsonSerializer.Deserialize<WsBrokerActionClientInputV2>(root.GetRawText(), options);
                }
                else
                {
                    return JsonSerializer.Deserialize<WsBrokerActionClientInput>(root.GetRawText(), options);
                }
            }
        }

        public override void Write(Utf8JsonWriter writer, WsBrokerActionClientInput value, JsonSerializerOptions options)
        {
            // Serializing by runtime type keeps the V2 fields. A null property is written as null
            // by the serializer without reaching this method.
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
