using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.AllocateResource;

/// <summary>
/// A result object for when making a AllocateResource WsBroker call and the response was 200 OK
/// </summary>
internal class WsBrokerAllocateResourceResult
{
    private string? _clientCapabilitiesString;
    private string? _dcvEndpointsString;
    private string? _extendedDcvEndpointsString;
    private string? _destinationEncryptionPublicKeyString;

    [JsonPropertyName("clientCapabilities")]
    public string? ClientCapabilitiesString
    {
        get => _clientCapabilitiesString;
        set => _clientCapabilitiesString = value;
    }

    [JsonPropertyName("dcvEndpoints")]
    public string? DCVEndpointString
    {
        get => _dcvEndpointsString;
        // The raw string is stored before parsing, so the getter returns it even when parsing
        // fails.
        set
        {
            _dcvEndpointsString = value;
            try
            {
                // A failed parse is swallowed and DCVEndpoints keeps its earlier value, the empty
                // list by default.
                DCVEndpoints = JsonSerializer.Deserialize<List<WsBrokerDCVEndpoint>>(value!);
            }
            catch { } // When empty string or null returned, wsBroker doesn't like it.
        }
    }

    [JsonPropertyName("extendedDcvEndpoints")]
    public string? ExtendedDCVEndpointsString
    {
        get => _extendedDcvEndpointsString;
        set
        {
            _extendedDcvEndpointsString = value;
            try
            {
                // If this throws, or the filter or mapping below throws, all three properties keep
                // their earlier values.
                ExtendedDCVEndpointsDto = JsonSerializer.Deserialize<List<ExtendedDCVEndpointDto>>(value!);

                // Create filtered enum collection from DTOs to make consumption easier
                ExtendedDCVEndpointsDto = [.. ExtendedDCVEndpointsDto.Where(x =>
                {
                    // Dedicated endpoint has no port available. For other case, v1.2 contract still allow not having port
                    var isParsable = Enum.TryParse(x.gatewayType, out DCVEndpointGatewayType _) &&
                           Enum.TryParse(x.ipVersion, out DCVEndpointIpVersionType _) &&
                           ushort.TryParse(x.port, out _);

                    // v1.2 contract, for UDP, we should not expect udp port, it should exist as default tcp port only.
                    // Dedicated QUIC endpoint still has tcpPort provided.
                    if (x.transport.ToUpper(CultureInfo.InvariantCulture) == DcvGatewayType.QUIC.ToString())
                    {
                        // Entries with a QUIC transport are dropped unless tcpPort is also
                        // numeric. Other transports may have a missing tcpPort.
                        isParsable &= ushort.TryParse(x.tcpPort, out _);
                    }
                    // Entries that fail the check are dropped silently, so the list can be shorter
                    // than the broker sent, or empty.
                    return isParsable;
                })];

                // The Parse calls cannot throw here because the filter above already checked each
                // value with TryParse.
                ExtendedDCVEndpoints = [.. ExtendedDCVEndpointsDto.Select(x => new ExtendedDCVEndpoint
                {
                    transport = x.transport,
                    hostname = x.hostname,
                    // Default gatewayAuthToken to a whitespace as this is a required field for endpoint constructions
                    gatewayAuthToken = x.gatewayAuthToken ?? " ",
                    port = ushort.Parse(x.port, CultureInfo.InvariantCulture),
                    gatewayType = Enum.Parse<DCVEndpointGatewayType>(x.gatewayType),
                    ipVersion = Enum.Parse<DCVEndpointIpVersionType>(x.ipVersion),
                    tcpHostname = x.tcpHostname,
                    tcpPort = x.tcpPort,
                    additionalEndpointAttributes = x.additionalEndpointAttributes
                })];
            }
            catch { }
        }
    }

    [JsonPropertyName("destinationEncryptionPublicKey")]
    public string? DestinationEncryptionPublicKeyString
    {
        get => _destinationEncryptionPublicKeyString;
        set
        {
            _destinationEncryptionPublicKeyString = value;
            // Unlike the endpoint setters this is not wrapped in a try, so a malformed key string
            // throws while the response is being deserialized. A null key string leaves the key null.
            DestinationEncryptionPublicKey = value is null ? null : JsonSerializer.Deserialize<WsBrokerDestinationEncryptionPublicKey>(value);
        }
    }

    [JsonIgnore]
    public WsBrokerDestinationEncryptionPublicKey? DestinationEncryptionPublicKey { get; private set; }
    [JsonPropertyName("loginType")]
    public string? LoginType { get; set; }
    [JsonPropertyName("authBlob")]
    public string? AuthBlob { get; set; }
    public string? SessionId { get; set; }
    public string? DestinationIpAddress { get; set; }
    [JsonPropertyName("preferredProtocol")]
    public string? PreferredProtocol { get; set; }
    [JsonConverter(typeof(StringToNullableIntConverter))]
    public int? RetryTimeoutSeconds { get; set; }
    [JsonConverter(typeof(StringToNullableIntConverter))]
    public int? RetryTimeSeconds { get; set; }
    public string? authBlobExpiryTime { get; set; }

    // Parsed/calculate fields that get populated when cast from JSON

    [JsonIgnore]
    public List<WsBrokerDCVEndpoint> DCVEndpoints { get; private set; } = [];
    [JsonIgnore]
    public List<ExtendedDCVEndpoint> ExtendedDCVEndpoints { get; private set; } = [];
    [JsonIgnore]
    public List<ExtendedDCVEndpointDto> ExtendedDCVEndpointsDto { get; private set; } = [];
}

/// <summary>
/// Accepts "30", 30 and null. Any other token, such as a boolean, throws JsonException.
/// </summary>
internal class StringToNullableIntConverter : JsonConverter<int?>
{
    public override int? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            string? stringValue = reader.GetString();
            if (int.TryParse(stringValue, out int intValue))
            {
                return intValue;
            }
            return null;
        }
        else if (reader.TokenType == JsonTokenType.Number)
        {
            // GetInt32 throws for fractional numbers or values outside int range, where the string
            // path returns null.
            return reader.GetInt32();
        }
        else if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        throw new JsonException($"Cannot convert {reader.TokenType} to int?");
    }

    public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            // Writes the number back as a string, matching the quoted form accepted on read.
            writer.WriteStringValue(value.Value.ToString());
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
