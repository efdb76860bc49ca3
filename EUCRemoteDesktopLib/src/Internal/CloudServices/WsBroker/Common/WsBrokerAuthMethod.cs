/*
 * Models the authentication methods a broker offers, one subtype per kind, all sharing AuthType,
 * MethodType, AuthProvider and a ServiceCapabilities map. WsBrokerAuthMethodJsonConverter picks
 * the subtype from those three strings. The list converter factory wraps it, so a JSON array of
 * methods becomes a List<WsBrokerAuthMethod> of mixed subtypes. Unrecognized combinations are kept
 * as raw JSON instead of failing the parse.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal class WsBrokerAuthMethod
    {
        public string AuthType { get; set; }
        public string MethodType { get; set; }
        public string AuthProvider { get; set; }
        public Dictionary<string, string> ServiceCapabilities { get; set; } = new();
    }

    internal class WsBrokerWarpDriveAuthMethod : WsBrokerAuthMethod
    {
        public string Url { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// Returns true when the capability map is null, lacks CredSource, or has a CredSource
        /// equal to SERVER after ToUpper. For example, "server" gives true and "CLIENT" gives
        /// false. The key lookup itself is case-sensitive.
        /// </summary>
        public bool CaptureCreds()
        {
            if (ServiceCapabilities == null ||
                !ServiceCapabilities.ContainsKey("CredSource") ||
                ServiceCapabilities["CredSource"].ToUpper() == "SERVER"
               )
            {
                return true;
            }

            return false;
        }
    }

    internal class WsBrokerSSOAuthMethod : WsBrokerAuthMethod
    {
        public string Url { get; set; }
        public string State { get; set; }
    }

    internal class WsBrokerDeviceAuthenticationAuthMethod : WsBrokerAuthMethod
    {
        public string Nonce { get; set; }
        public List<string> Certificates { get; set; } = new();
    }

    internal class WsBrokerReauthenticateAuthMethod : WsBrokerAuthMethod
    {
    }

    internal class WsBrokerReconnectAuthMethod : WsBrokerAuthMethod
    {
    }

    internal class WsBrokerUnknownAuthenticationMethod : WsBrokerAuthMethod
    {
        public string Json { get; set; }
    }

    internal class WsBrokerAuthMethodJsonConverter : JsonConverter<WsBrokerAuthMethod>
    {
        public override WsBrokerAuthMethod Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var jsonDoc = JsonDocument.ParseValue(ref reader);
            var root = jsonDoc.RootElement;

            // Unlike the details converter, a JSON null here stays null rather than becoming
            // empty. Missing and null values alike fail every test and reach the unknown branch.
            var authType = root.TryGetProperty("AuthType", out var atType) ? atType.GetString() : string.Empty;
            var methodType = root.TryGetProperty("MethodType", out var mtType) ? mtType.GetString() : string.Empty;
            var authProvider = root.TryGetProperty("AuthProvider", out var apType) ? apType.GetString() : string.Empty;

            // The SSO test must come first because the next branch matches any OAUTH/USER pair.
            // For example, OAUTH, USER, SAML_IAM gives WsBrokerSSOAuthMethod, while OAUTH, USER
            // with no provider gives WsBrokerWarpDriveAuthMethod.
            if (authType == "OAUTH" && methodType == "USER" && (authProvider == "SSO" || authProvider == "IDC" || authProvider == "SAML_IAM"))
            {
                return JsonSerializer.Deserialize<WsBrokerSSOAuthMethod>(root.GetRawText(), options);
            }
            else if (authType == "OAUTH" && methodType == "USER")
            {
                return JsonSerializer.Deserialize<WsBrokerWarpDriveAuthMethod>(root.GetRawText(), options);
            }
            else if (authType == "CERTIFICATE" && methodType == "DEVICE")
            {
                return JsonSerializer.Deserialize<WsBrokerDeviceAuthenticationAuthMethod>(root.GetRawText(), options);
            }
            else if (authType == "TOKEN" && methodType == "REAUTHENTICATE")
            {
                return JsonSerializer.Deserialize<WsBrokerReauthenticateAuthMethod>(root.GetRawText(), options);
            }
            else if (authType == "TOKEN" && methodType == "USER")
            {
                return JsonSerializer.Deserialize<WsBrokerReconnectAuthMethod>(root.GetRawText(), options);
            }
            else
            {
                // Keeps the raw element text plus AuthType and MethodType. AuthProvider is not
                // copied, and ServiceCapabilities stays at its empty default.
                return new WsBrokerUnknownAuthenticationMethod { Json = root.GetRawText(), AuthType = authType, MethodType = methodType };
            }
        }

        public override void Write(Utf8JsonWriter writer, WsBrokerAuthMethod value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }

    internal class WsBrokerAuthMethodListConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            // GetGenericTypeDefinition throws on a non-generic type, so that case is rejected
            // first.
            if (!typeToConvert.IsGenericType)
            {
                return false;
            }

            // Matches List<WsBrokerAuthMethod> exactly, not lists of subtypes or other collection
            // types.
            return typeToConvert.GetGenericTypeDefinition() == typeof(List<>) &&
                   typeToConvert.GetGenericArguments()[0] == typeof(WsBrokerAuthMethod);
        }

        public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            return new WsBrokerAuthMethodListConverter();
        }

        private class WsBrokerAuthMethodListConverter : JsonConverter<List<WsBrokerAuthMethod>>
        {
            public override List<WsBrokerAuthMethod> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var authMethods = new List<WsBrokerAuthMethod>();
                var converter = new WsBrokerAuthMethodJsonConverter();

                // The reader must sit on the array's opening token. A JSON null never arrives
                // here, because the serializer handles null for reference types itself and gives a
                // null list.
                if (reader.TokenType != JsonTokenType.StartArray)
                {
                    throw new JsonException();
                }

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndArray)
                    {
                        break;
                    }

                    // JsonDocument.ParseValue inside the element converter consumes the whole
                    // object and leaves the reader on its closing token, so the next Read moves to
                    // the following element or to EndArray. For example,
                    // [{"AuthType":"TOKEN","MethodType":"USER"},{}] yields a reconnect method and
                    // then an unknown one.
                    var authMethod = converter.Read(ref reader, typeof(WsBrokerAuthMethod), options);
                    authMethods.Add(authMethod);
                }

                return authMethods;
            }

            public override void Write(Utf8JsonWriter writer, List<WsBrokerAuthMethod> value, JsonSerializerOptions options)
            {
                writer.WriteStartArray();

                var converter = new WsBrokerAuthMethodJsonConverter();

                foreach (var authMethod in value)
                {
                    // Each element is written through its runtime type, so subtype fields such as
                    // Url or Nonce are kept.
                    converter.Write(writer, authMethod, options);
                }

                writer.WriteEndArray();
            }
        }
    }
}
