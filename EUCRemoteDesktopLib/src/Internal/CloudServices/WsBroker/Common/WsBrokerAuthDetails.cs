/*
 * Models the authentication details a client sends back to the broker, with one subtype per kind
 * of authentication and shared MethodType, AuthType, AuthProvider and PKCECodeVerifier fields. The
 * converter reads those three discriminator strings and deserializes the whole object into the
 * matching subtype, falling back to WsBrokerUnknownAuthenticationDetails. Writing uses the runtime
 * type, so subtype fields are kept.
 */
#nullable enable
using System.Text.Json;
using System.Text.Json.Serialization;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    internal abstract class WsBrokerAuthDetails
    {
        public string MethodType { get; set; }
        public string AuthType { get; set; }
        public string AuthProvider { get; set; }
        public string PKCECodeVerifier { get; set; }
    }

    internal class WsBrokerWarpDriveAuthenticationAuthDetails : WsBrokerAuthDetails
    {
        public string Token { get; set; }
    }

    internal class WsBrokerSSOAuthenticationAuthDetails : WsBrokerAuthDetails
    {
        public string Token { get; set; }
        public string State { get; set; }
        /// <summary>
        /// Hides the base property to make it nullable for this subtype while sharing its storage,
        /// so both views read the same value. The ! only silences the nullable warning; null can
        /// still be stored.
        /// </summary>
        public new string? PKCECodeVerifier { get => base.PKCECodeVerifier; set => base.PKCECodeVerifier = value!; }
    }

    internal class WsBrokerReconnectAuthDetails : WsBrokerAuthDetails
    {
        public string Token { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    internal class WsBrokerDeviceAuthenticationAuthDetails : WsBrokerAuthDetails
    {
        public string Nonce { get; set; }
        public List<string> Certificates { get; set; } = new();
    }

    internal class WsBrokerReauthenticateAuthDetails : WsBrokerAuthDetails
    {
        public string Token { get; set; }
    }

    internal class WsBrokerUnknownAuthenticationDetails : WsBrokerAuthDetails
    {
        public string Json { get; set; }
    }

    internal class WsBrokerAuthDetailsConverter : JsonConverter<WsBrokerAuthDetails>
    {
        public override WsBrokerAuthDetails Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            using var jsonDoc = JsonDocument.ParseValue(ref reader);
            var root = jsonDoc.RootElement;
            // A missing AuthType or MethodType, or a JSON null, becomes an empty string, which
            // matches no branch. AuthProvider has no such fallback and can be null, which also
            // matches nothing.
            var authType = root.TryGetProperty("AuthType", out var atType) ? atType.GetString() ?? string.Empty : string.Empty;
            var methodType = root.TryGetProperty("MethodType", out var mtType) ? mtType.GetString() ?? string.Empty : string.Empty;
            var authProvider = root.TryGetProperty("AuthProvider", out var apType) ? apType.GetString() : string.Empty;

            // Branch order matters: the SSO test must come before the general OAUTH/USER test. For
            // example, OAUTH, USER, IDC gives the SSO type, while OAUTH, USER with the provider
            // absent or "OTHER" gives the WarpDrive type. Comparisons are ordinal and
            // case-sensitive, so "oauth" lands in the unknown branch.
            if (authType == "OAUTH" && methodType == "USER" && (authProvider == "SSO" || authProvider == "IDC" || authProvider == "SAML_IAM"))
            {
                return JsonSerializer.Deserialize<WsBrokerSSOAuthenticationAuthDetails>(root, options);
            }
            else if (authType == "OAUTH" && methodType == "USER")
            {
                return JsonSerializer.Deserialize<WsBrokerWarpDriveAuthenticationAuthDetails>(root, options);
            }
            else if (authType == "CERTIFICATE" && methodType == "DEVICE")
            {
                return JsonSerializer.Deserialize<WsBrokerDeviceAuthenticationAuthDetails>(root.GetRawText(), options);
            }
            else if (authType == "TOKEN" && methodType == "REAUTHENTICATE")
            {
                return JsonSerializer.Deserialize<WsBrokerReauthenticateAuthDetails>(root.GetRawText(), options);
            }
            else if (authType == "TOKEN" && methodType == "USER")
            {
                return JsonSerializer.Deserialize<WsBrokerReconnectAuthDetails>(root.GetRawText(), options);
            }
            else
            {
                return JsonSerializer.Deserialize<WsBrokerUnknownAuthenticationDetails>(root, options);
            }
        }

        public override void Write(Utf8JsonWriter writer, WsBrokerAuthDetails value, JsonSerializerOptions options)
        {
            // Passing value.GetType() makes the serializer use the concrete subtype's contract, so
            // Token, Nonce and similar fields are written.
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
