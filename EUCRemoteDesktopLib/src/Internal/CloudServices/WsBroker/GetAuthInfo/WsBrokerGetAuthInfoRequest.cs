/*
 * Defines the get-auth-info request body and the converter for its AuthIdentifiers property, which
 * holds either a registration code or a connection alias. Reading inspects the JSON object for one
 * of the two keys and deserializes the matching subtype. Writing serializes through the concrete
 * type so its list property appears. Any other shape fails with a JsonException in both
 * directions.
 */
#nullable enable
using System.Text.Json;
using System.Text.Json.Serialization;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using JsonSerializableAttribute = System.Text.Json.Serialization.JsonSerializableAttribute;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.GetAuthInfo
{
    [JsonSerializable(typeof(WsBrokerGetAuthInfoRequest))]
    
    internal class WsBrokerGetAuthInfoRequest
    {
        public string Version { get; set; }

        [JsonConverter(typeof(WsBrokerAuthIdentifiersConverter))]
        public WsBrokerAuthIdentifiers AuthIdentifiers { get; set; }

        public WsBrokerClientInfo ClientInfo { get; set; }
    }

    internal class WsBrokerAuthIdentifiersConverter : JsonConverter<WsBrokerAuthIdentifiers>
    {
        public override WsBrokerAuthIdentifiers? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var jsonDoc = JsonDocument.ParseValue(ref reader);
            var root = jsonDoc.RootElement;

            // The registration code is tested first, so an object carrying both keys becomes a
            // WsRegistrationCode and the alias is dropped.
            if (root.TryGetProperty("WS_REGISTRATION_CODE", out JsonElement registrationCode))
            {
                return JsonSerializer.Deserialize<WsRegistrationCode>(root.GetRawText(), options);
            }
            else if (root.TryGetProperty("WS_CONNECTION_ALIAS", out JsonElement connectionAlias))
            {
                return JsonSerializer.Deserialize<WsConnectionAlias>(root.GetRawText(), options);
            }

            throw new JsonException("Unknown AuthIdentifiers type");
        }

        public override void Write(Utf8JsonWriter writer, WsBrokerAuthIdentifiers value, JsonSerializerOptions options)
        {
            switch (value)
            {
                case WsRegistrationCode registrationCode:
                    // Serializing with the concrete static type writes WS_REGISTRATION_CODE. The
                    // base type has no properties, so serializing as the base would give an empty
                    // object.
                    JsonSerializer.Serialize(writer, registrationCode, options);
                    break;
                case WsConnectionAlias connectionAlias:
                    JsonSerializer.Serialize(writer, connectionAlias, options);
                    break;
                default:
                    throw new JsonException($"Unknown AuthIdentifiers type: {value.GetType()}");
            }
        }
    }
}
