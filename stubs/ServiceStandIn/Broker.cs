// Stand-in for the desktop broker: POST / with the operation named by the X-Amz-Target header
// (com.amazonaws.wsbrokerservice.WSBrokerService.<Op>) and JSON bodies shaped as the client's broker
// models serialize them. GetAuthInfo, Authenticate, GetResources, PerformResourceAction (CONNECT and the
// self-service actions) and GetHeartBeatInfo answer from the data file's organizations, users and
// desktops and from what was sent. Broker errors come back as HTTP 200 with {"Code","Message"}, the
// body the client's WsBrokerResponse.ThrowOnError maps.
using System.Security.Cryptography;
using System.Formats.Asn1;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

/// <summary>
/// Every broker operation runs under the shared state's Gate lock, so sessions, issued codes,
/// desktops and the action log change one request at a time. GetAuthInfo opens a BrokerSession and
/// offers the organization's sign-in methods, offering DEVICE alone when the organization lists it.
/// For such an organization, Authenticate then requires a verified device before a user sign-in,
/// and it removes the PASSWORD or SSO code it accepts. SignIn sets the auth token that
/// GetResources, PerformResourceAction and GetHeartBeatInfo find the session by. Desktops are
/// passed through state.Settle before they are read, and each resource action is logged in
/// state.Actions with its result.
/// </summary>
internal static class Broker
{
    private const string TargetPrefix = "com.amazonaws.wsbrokerservice.WSBrokerService.";

    public static void Map(WebApplication app, StandInState state)
    {
        app.MapPost("/", async (HttpRequest request) =>
        {
            var target = request.Headers["X-Amz-Target"].ToString();
            var body = await Wire.ReadJson(request);
            if (body == null || !target.StartsWith(TargetPrefix, StringComparison.Ordinal))
            {
                return Results.BadRequest(new { __type = "com.amazon.coral.service#UnknownOperationException" });
            }
            var baseUrl = Wire.BaseUrl(request);
            lock (state.Gate)
            {
                return target[TargetPrefix.Length..] switch
                {
                    "GetAuthInfo" => GetAuthInfo(state, body, baseUrl),
                    "Authenticate" => Authenticate(state, body, baseUrl),
                    "GetResources" => GetResources(state, body),
                    "PerformResourceAction" => PerformResourceAction(state, body),
                    "GetHeartBeatInfo" => GetHeartBeatInfo(state, body, baseUrl),
                    _ => Results.BadRequest(new { __type = "com.amazon.coral.service#UnknownOperationException" }),
                };
            }
        });

        // Test hook: a device certificate (PFX, no password) issued by the root that DEVICE sign-in trusts.
        app.MapPost("/standin/device-certificate", () =>
            Wire.Json(new { Pfx = Convert.ToBase64String(DeviceTrust.IssueDeviceCertificate()) }));
    }

    public static IResult Error(string code, string message) => Wire.Json(new { Code = code, Message = message });

    private static IResult GetAuthInfo(StandInState state, JsonObject body, string baseUrl)
    {
        var code = Wire.Str(body, "AuthIdentifiers", "WS_REGISTRATION_CODE", "0")
            ?? Wire.Str(body, "AuthIdentifiers", "WS_CONNECTION_ALIAS", "0");
        var org = state.FindOrgByCode(code);
        if (org == null)
        {
            return Error("INVALID_INPUT", $"Registration code or alias '{code}' is not valid");
        }
        var session = new BrokerSession
        {
            SessionId = Guid.NewGuid().ToString(),
            Org = org,
            PkceCodeChallenge = Wire.Str(body, "ClientInfo", "PKCECodeChallenge"),
        };
        state.Sessions[session.SessionId] = session;
        var prefilledUser = Wire.Str(body, "ClientInfo", "PrepopulatedUserName");
        var methods = org.AuthMethods.Contains("DEVICE")
            ? new List<string> { "DEVICE" }
            : org.AuthMethods;
        return Wire.Json(new
        {
            Version = Wire.Str(body, "Version"),
            SessionContext = new { session.SessionId },
            DomainProperties = new { OrganizationName = org.OrgName, org.DirectoryId },
            AuthMethods = AuthMethodsFor(session, methods, baseUrl, prefilledUser),
        });
    }

    /// <summary>The wire form of the org's sign-in methods for this session.</summary>
    private static List<object> AuthMethodsFor(BrokerSession session, IEnumerable<string> methods, string baseUrl, string? user)
    {
        var list = new List<object>();
        foreach (var method in methods)
        {
            switch (method)
            {
                case "PASSWORD":
                    var login = $"{baseUrl}/login?session={Uri.EscapeDataString(session.SessionId)}";
                    if (!string.IsNullOrEmpty(user))
                    {
                        login += $"&username={Uri.EscapeDataString(user)}";
                    }
                    list.Add(new
                    {
                        AuthType = "OAUTH", MethodType = "USER", AuthProvider = "WARP_DRIVE",
                        Url = login, Username = user,
                        ServiceCapabilities = new Dictionary<string, string> { ["CredSource"] = "SERVER" },
                    });
                    break;
                case "SSO":
                    session.SsoState ??= StandInState.NewToken();
                    list.Add(new
                    {
                        AuthType = "OAUTH", MethodType = "USER", AuthProvider = "SSO",
                        Url = $"{baseUrl}/sso?session={Uri.EscapeDataString(session.SessionId)}&state={session.SsoState}",
                        State = session.SsoState,
                    });
                    break;
                case "DEVICE":
                    session.Nonce = StandInState.NewToken();
                    list.Add(new
                    {
                        AuthType = "CERTIFICATE", MethodType = "DEVICE",
                        session.Nonce,
                        Certificates = new[] { DeviceTrust.RootPem },
                    });
                    break;
            }
        }
        return list;
    }

    private static IResult Authenticate(StandInState state, JsonObject body, string baseUrl)
    {
        var sessionId = Wire.Str(body, "SessionContext", "SessionId");
        var details = Wire.Walk(body, "AuthDetails");
        var authType = Wire.Str(details, "AuthType");
        var methodType = Wire.Str(details, "MethodType");
        var provider = Wire.Str(details, "AuthProvider");
        var token = Wire.Str(details, "Token");

        if (authType == "TOKEN")
        {
            // Reconnect and re-authenticate: a still-valid auth token signs the same user in again.
            var signedIn = state.FindSignedIn(token);
            return signedIn == null
                ? Error("USER_AUTH_FAILURE", "The token is not valid")
                : SignIn(state, signedIn, signedIn.User!, signedIn.AuthProvider, baseUrl);
        }

        if (sessionId == null || !state.Sessions.TryGetValue(sessionId, out var session))
        {
            return Error("USER_AUTH_FAILURE", "Unknown session");
        }

        if (authType == "CERTIFICATE" && methodType == "DEVICE")
        {
            var certificates = (Wire.Walk(details, "Certificates") as JsonArray)?
                .Select(c => c?.GetValue<string>() ?? "").ToList() ?? new List<string>();
            if (session.Nonce == null || !DeviceTrust.Verify(Wire.Str(details, "Nonce"), certificates, session.Nonce))
            {
                return Error("DEVICE_AUTH_FAILURE", "The device certificate is not trusted or the nonce signature is wrong");
            }
            session.Nonce = null;
            session.DeviceVerified = true;
            var next = session.Org.AuthMethods.Where(m => m != "DEVICE").ToList();
            return Wire.Json(new
            {
                SessionContext = new { session.SessionId },
                NextAuthMethods = AuthMethodsFor(session, next, baseUrl, null),
            });
        }

        if (authType != "OAUTH" || methodType != "USER")
        {
            return Error("USER_AUTH_FAILURE", $"Unsupported sign-in {authType}/{methodType}");
        }
        if (session.Org.AuthMethods.Contains("DEVICE") && !session.DeviceVerified)
        {
            return Error("ACCESS_DENIED", "This organization requires a trusted device first");
        }
        var kind = provider is "SSO" or "IDC" or "SAML_IAM" ? "SSO" : "PASSWORD";
        if (token == null || !state.IssuedCodes.TryGetValue(token, out var issued)
            || issued.Kind != kind || issued.SessionId != session.SessionId)
        {
            return Error("USER_AUTH_FAILURE", "The sign-in code is not valid or was already used");
        }
        if (kind == "SSO")
        {
            var verifier = Wire.Str(details, "PKCECodeVerifier");
            if (Wire.Str(details, "State") != session.SsoState || !PkceMatches(session.PkceCodeChallenge, verifier))
            {
                return Error("USER_AUTH_FAILURE", "The SSO state or code verifier does not match");
            }
        }
        state.IssuedCodes.Remove(token);
        return SignIn(state, session, issued.User, provider, baseUrl);
    }

    private static bool PkceMatches(string? challenge, string? verifier)
    {
        if (string.IsNullOrEmpty(challenge))
        {
            return true;
        }
        if (verifier == null)
        {
            return false;
        }
        var s256 = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)))
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return challenge == s256 || challenge == verifier;
    }

    private static IResult SignIn(StandInState state, BrokerSession session, UserRecord user, string? provider, string baseUrl)
    {
        session.User = user;
        session.AuthProvider = provider;
        session.AuthToken = StandInState.NewToken();
        session.TokenExpiry = DateTimeOffset.UtcNow.AddSeconds(state.Data.TokenLifetimeSeconds);
        var authToken = new { Value = session.AuthToken, ExpirationTimestamp = session.TokenExpiry.ToUnixTimeMilliseconds() };
        return Wire.Json(new
        {
            AuthToken = authToken,
            AuthProviderInfo = new { session.Org.DirectoryId, session.Org.DomainName, AuthBlobs = new Dictionary<string, string>() },
            SessionContext = new { session.SessionId, AuthProvider = provider, AuthToken = authToken },
            FallbackAuthMethod = session.Org.FallbackAuthMethod == null ? null
                : AuthMethodsFor(session, [session.Org.FallbackAuthMethod], baseUrl, user.UserName).FirstOrDefault(),
        });
    }

    private static BrokerSession? SignedInBy(StandInState state, JsonObject body) =>
        state.FindSignedIn(Wire.Str(body, "AuthToken", "Value") ?? Wire.Str(body, "SessionContext", "AuthToken", "Value"));

    private static IResult GetResources(StandInState state, JsonObject body)
    {
        var session = SignedInBy(state, body);
        if (session == null)
        {
            return Error("UNAUTHORIZED_REQUEST", "The auth token is not valid");
        }
        var wanted = (Wire.Walk(body, "Filters") as JsonArray)?
            .Where(f => Wire.Str(f, "FilterType") == "RESOURCE_TYPE")
            .Select(f => Wire.Str(f, "FilterValue")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var resources = session.User!.Desktops
            .Where(state.Desktops.ContainsKey)
            .Select(id => state.Settle(state.Desktops[id]))
            .Where(d => wanted == null || wanted.Count == 0 || wanted.Contains(d.ResourceType))
            .Select(d => Resource(state, d))
            .ToList();
        return Wire.Json(new
        {
            PollingConfiguration = new { state.Data.PollingIntervalSeconds },
            SessionContext = new { session.SessionId, session.AuthProvider },
            Resources = resources,
        });
    }

    private static object Resource(StandInState state, DesktopRecord d) => new
    {
        d.ResourceId,
        d.ResourceType,
        d.State,
        ResourceDetails = new
        {
            WorkSpaceName = d.Name,
            d.ComputeType,
            d.IpAddress,
            RootVolumeSizeInGiB = $"{d.RootVolumeSizeInGiB}",
            UserVolumeSizeInGiB = $"{d.UserVolumeSizeInGiB}",
            d.RunningMode,
            PendingActions = d.PendingAction ?? "",
            d.CreationTime,
            WorkSpaceOperatingSystemType = d.OperatingSystemType,
            WorkSpaceOperatingSystemName = d.OperatingSystemName,
        },
        ActionsAuthorized = d.Actions
            .Where(a => a == "CONNECT" || d.BusyUntil == null)
            .Select(a => new
            {
                ActionType = a,
                ActionUserInput = OfferedInput(state, d, a)?.ToDictionary(i => i.Key, i => new { Type = "STRING", Values = i.Value }),
            })
            .ToList(),
    };

    /// <summary>The values each action offers, worked out from the desktop's record.</summary>
    private static Dictionary<string, List<string>>? OfferedInput(StandInState state, DesktopRecord d, string action)
    {
        var types = state.Data.ComputeTypes;
        var at = types.IndexOf(d.ComputeType);
        var increments = state.Data.VolumeIncrementsGiB;
        return action switch
        {
            "CONNECT" => new() { ["Protocols"] = d.Protocols.ToList() },
            "MODIFY_RUNNING_MODE_PROPERTIES" => new() { ["NewRunningMode"] = state.Data.RunningModes.Where(m => m != d.RunningMode).ToList() },
            "CHANGE_COMPUTE_TYPE" => new()
            {
                ["NewComputeUpgradeType"] = types.Skip(at + 1).ToList(),
                ["NewComputeDowngradeType"] = at > 0 ? types.Take(at).ToList() : new List<string>(),
            },
            "INCREASE_VOLUME_SIZE" => new()
            {
                ["NewRootVolumeSizeInGib"] = increments.Select(i => $"{d.RootVolumeSizeInGiB + i}").ToList(),
                ["NewUserVolumeSizeInGib"] = increments.Select(i => $"{d.UserVolumeSizeInGiB + i}").ToList(),
            },
            _ => null,
        };
    }

    private static IResult PerformResourceAction(StandInState state, JsonObject body)
    {
        var session = SignedInBy(state, body);
        if (session == null)
        {
            return Error("UNAUTHORIZED_REQUEST", "The auth token is not valid");
        }
        var resourceId = Wire.Str(body, "Resource", "ResourceId");
        if (resourceId == null || !session.User!.Desktops.Contains(resourceId, StringComparer.OrdinalIgnoreCase)
            || !state.Desktops.TryGetValue(resourceId, out var desktop))
        {
            return Error("RESOURCE_NOT_FOUND", $"No desktop '{resourceId}' for this user");
        }
        state.Settle(desktop);
        var action = Wire.Str(body, "Action", "ActionType") ?? "";
        var input = Wire.Walk(body, "Action", "ActionUserInput") as JsonObject;
        if (!desktop.Actions.Contains(action))
        {
            return Error("ACCESS_DENIED", $"Action {action} is not allowed on desktop {resourceId}");
        }
        var record = new JsonObject
        {
            ["ResourceId"] = resourceId,
            ["ActionType"] = action,
            ["ActionUserInput"] = input?.DeepClone(),
        };
        state.Actions.Add(record);
        if (action == "CONNECT")
        {
            return Connect(state, session, desktop, body, record);
        }
        if (desktop.BusyUntil != null || desktop.State != "AVAILABLE" && desktop.State != "STOPPED")
        {
            record["Result"] = "WORKSPACE_INVALID_STATE";
            return Error("WORKSPACE_INVALID_STATE", $"Desktop {resourceId} is {desktop.State}");
        }
        var offered = OfferedInput(state, desktop, action);
        string? Offered(string inputName, string offeredName)
        {
            var value = Wire.Str(input, inputName);
            return value != null && offered != null && offered.TryGetValue(offeredName, out var values)
                && values.Contains(value) ? value : null;
        }
        string busyState;
        switch (action)
        {
            case "REBOOT":
                busyState = "REBOOTING";
                break;
            case "REBUILD":
                busyState = "REBUILDING";
                break;
            case "MODIFY_RUNNING_MODE_PROPERTIES":
                var mode = Offered("NewRunningMode", "NewRunningMode");
                if (mode == null) return Refuse(record, "NewRunningMode");
                desktop.RunningMode = mode;
                busyState = "UPDATING";
                break;
            case "CHANGE_COMPUTE_TYPE":
                var compute = Offered("NewComputeUpgradeType", "NewComputeUpgradeType")
                    ?? Offered("NewComputeDowngradeType", "NewComputeDowngradeType");
                if (compute == null) return Refuse(record, "NewComputeUpgradeType/NewComputeDowngradeType");
                desktop.ComputeType = compute;
                busyState = "UPDATING";
                break;
            case "INCREASE_VOLUME_SIZE":
                var root = Offered("NewRootVolume", "NewRootVolumeSizeInGib");
                var user = Offered("NewUserVolume", "NewUserVolumeSizeInGib");
                if (root == null && user == null) return Refuse(record, "NewRootVolume/NewUserVolume");
                if (root != null) desktop.RootVolumeSizeInGiB = int.Parse(root);
                if (user != null) desktop.UserVolumeSizeInGiB = int.Parse(user);
                busyState = "UPDATING";
                break;
            default:
                return Refuse(record, "ActionType");
        }
        desktop.State = busyState;
        desktop.PendingAction = action;
        desktop.BusyUntil = DateTimeOffset.UtcNow.AddSeconds(state.Data.TransitionSeconds);
        record["Result"] = "PENDING";
        return Wire.Json(new { ActionResult = new { ResultType = "PENDING" } });
    }

    private static IResult Refuse(JsonObject record, string what)
    {
        record["Result"] = "INVALID_INPUT";
        return Error("INVALID_INPUT", $"{what} is missing or not offered");
    }

    /// <summary>
    /// Allocation: a stopped desktop starts and the client is told to retry until the start time has
    /// passed; an available one gets the stream's endpoints on this stand-in's TCP/UDP ports.
    /// </summary>
    private static IResult Connect(StandInState state, BrokerSession session, DesktopRecord desktop, JsonObject body, JsonObject record)
    {
        var protocol = Wire.Str(body, "Action", "ActionUserInput", "Protocol");
        if (protocol == null || !desktop.Protocols.Contains(protocol, StringComparer.OrdinalIgnoreCase))
        {
            record["Result"] = "INVALID_INPUT";
            return Error("INVALID_INPUT", $"Protocol '{protocol}' is not offered by desktop {desktop.ResourceId}");
        }
        var context = new { session.SessionId, session.AuthProvider };
        if (desktop.State == "STOPPED")
        {
            desktop.State = "STARTING";
            desktop.PendingAction = "START";
            desktop.BusyUntil = DateTimeOffset.UtcNow.AddSeconds(state.Data.StartSeconds);
        }
        if (desktop.BusyUntil is { } until)
        {
            var wait = Math.Max(1, (int)Math.Ceiling((until - DateTimeOffset.UtcNow).TotalSeconds));
            record["Result"] = "PENDING_RETRY";
            return Wire.Json(new
            {
                ActionResult = new { ResultType = "PENDING_RETRY", ResultValues = new { RetryTimeSeconds = wait } },
                SessionContext = context,
            });
        }
        if (desktop.State != "AVAILABLE")
        {
            record["Result"] = "WORKSPACE_INVALID_STATE";
            return Error("WORKSPACE_INVALID_STATE", $"Desktop {desktop.ResourceId} is {desktop.State}");
        }

        var dcvSessionId = Guid.NewGuid().ToString();
        var gatewayToken = StandInState.NewToken();
        var authBlob = StandInState.NewToken();
        var tcp = $"{state.TcpPort}";
        var udp = $"{state.UdpPort}";
        var dcvEndpoints = new object[]
        {
            new { transport = "tcp", url = $"127.0.0.1/?gatewayToken={gatewayToken}", port = tcp },
            new { transport = "quic", url = $"127.0.0.1/?gatewayToken={gatewayToken}", port = udp },
        };
        var extended = new object[]
        {
            new { transport = "TCP", hostname = "127.0.0.1", gatewayAuthToken = gatewayToken, port = tcp, gatewayType = "NLB", ipVersion = "IPv4" },
            new { transport = "QUIC", hostname = "127.0.0.1", gatewayAuthToken = gatewayToken, port = udp, gatewayType = "NLB", ipVersion = "IPv4", tcpHostname = "127.0.0.1", tcpPort = tcp },
        };
        var key = state.DesktopKey.ExportParameters(false);
        var publicKey = new { modulus = Convert.ToBase64String(key.Modulus!), exponent = Convert.ToBase64String(key.Exponent!) };
        record["Result"] = "SUCCESS_REDIRECT";
        record["SessionId"] = dcvSessionId;
        record["Protocol"] = protocol;
        record["ClientDeviceId"] = (Wire.Walk(body, "WSPClientMetadata") as JsonArray)?
            .FirstOrDefault(kv => Wire.Str(kv, "Key") == "ClientDeviceId") is JsonNode kv ? Wire.Str(kv, "Value") : null;
        return Wire.Json(new
        {
            ActionResult = new
            {
                ResultType = "SUCCESS_REDIRECT",
                ResultValues = new Dictionary<string, object?>
                {
                    ["SessionId"] = dcvSessionId,
                    ["dcvEndpoints"] = JsonSerializer.Serialize(dcvEndpoints),
                    ["extendedDcvEndpoints"] = JsonSerializer.Serialize(extended),
                    ["destinationEncryptionPublicKey"] = JsonSerializer.Serialize(publicKey),
                    ["authBlob"] = authBlob,
                    ["authBlobExpiryTime"] = $"{session.TokenExpiry.ToUnixTimeMilliseconds()}",
                    ["preferredProtocol"] = "TCP",
                    ["DestinationIpAddress"] = desktop.IpAddress,
                },
            },
            SessionContext = context,
        });
    }

    private static IResult GetHeartBeatInfo(StandInState state, JsonObject body, string baseUrl)
    {
        var token = Wire.Str(body, "AuthToken", "Value");
        var session = state.FindSignedIn(token);
        if (session == null || session.SessionId != Wire.Str(body, "SessionId"))
        {
            return Error("UNAUTHORIZED_REQUEST", "The session or auth token is not valid");
        }
        var heartbeatSessionId = Guid.NewGuid().ToString();
        // The first heartbeat carries the session's auth token; each heartbeat hands out the next one.
        state.HeartbeatTokens[heartbeatSessionId] = token!;
        return Wire.Json(new
        {
            SessionContext = new { session.SessionId, session.AuthProvider },
            HeartBeatEndpoint = $"{baseUrl}/sso/heartbeat",
            HeartBeatSessionId = heartbeatSessionId,
            HeartBeatContext = new { IntervalInSeconds = state.Data.HeartbeatIntervalSeconds },
        });
    }
}

/// <summary>
/// The root that DEVICE sign-in trusts (made fresh on each start) and the check of a signed nonce:
/// a CMS signature over the nonce by a certificate whose chain ends at that root.
/// </summary>
internal static class DeviceTrust
{
    private static readonly X509Certificate2 Root = MakeRoot();

    public static string RootPem { get; } = Root.ExportCertificatePem();

    private static X509Certificate2 MakeRoot()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Stand-in Device Root", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
    }

    public static byte[] IssueDeviceCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN=Stand-in Device {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
        var serial = RandomNumberGenerator.GetBytes(16);
        using var issued = request.Create(Root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), serial);
        using var withKey = issued.CopyWithPrivateKey(key);
        return withKey.Export(X509ContentType.Pfx);
    }

    public static bool Verify(string? signedNonce, List<string> chainPem, string nonce)
    {
        try
        {
            var certificates = chainPem.Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => X509Certificate2.CreateFromPem(p)).ToList();
            var signer = VerifiedSigner(Convert.FromBase64String(signedNonce ?? ""), Encoding.UTF8.GetBytes(nonce), certificates);
            if (signer == null)
            {
                return false;
            }
            using var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(Root);
            chain.ChainPolicy.ExtraStore.AddRange(certificates.ToArray());
            return chain.Build(signer);
        }
        catch (Exception e) when (e is CryptographicException or FormatException or AsnContentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Reads a CMS SignedData (PKCS#7, content attached) and returns the certificate whose key made its
    /// signature, when the signed content is the expected bytes and the message digest matches.
    /// </summary>
    private static X509Certificate2? VerifiedSigner(byte[] cms, byte[] expectedContent, List<X509Certificate2> certificates)
    {
        var contentInfo = new AsnReader(cms, AsnEncodingRules.BER).ReadSequence();
        if (contentInfo.ReadObjectIdentifier() != "1.2.840.113549.1.7.2")
        {
            return null;
        }
        var signedData = contentInfo.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0)).ReadSequence();
        signedData.ReadInteger();
        signedData.ReadSetOf();
        var encapsulated = signedData.ReadSequence();
        encapsulated.ReadObjectIdentifier();
        var content = encapsulated.HasData
            ? encapsulated.ReadSequence(new Asn1Tag(TagClass.ContextSpecific, 0)).ReadOctetString()
            : Array.Empty<byte>();
        if (!content.AsSpan().SequenceEqual(expectedContent))
        {
            return null;
        }
        if (signedData.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
        {
            var embedded = signedData.ReadSetOf(new Asn1Tag(TagClass.ContextSpecific, 0));
            while (embedded.HasData)
            {
                certificates.Add(X509CertificateLoader.LoadCertificate(embedded.ReadEncodedValue().Span));
            }
        }
        if (signedData.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 1)))
        {
            signedData.ReadEncodedValue();
        }
        var signerInfo = signedData.ReadSetOf().ReadSequence();
        signerInfo.ReadInteger();
        signerInfo.ReadEncodedValue();
        var hash = signerInfo.ReadSequence().ReadObjectIdentifier() switch
        {
            "2.16.840.1.101.3.4.2.1" => HashAlgorithmName.SHA256,
            "2.16.840.1.101.3.4.2.2" => HashAlgorithmName.SHA384,
            "2.16.840.1.101.3.4.2.3" => HashAlgorithmName.SHA512,
            "1.3.14.3.2.26" => HashAlgorithmName.SHA1,
            _ => throw new CryptographicException("Unknown digest algorithm"),
        };
        var signed = expectedContent;
        if (signerInfo.PeekTag().HasSameClassAndValue(new Asn1Tag(TagClass.ContextSpecific, 0)))
        {
            // Signed attributes: the signature covers their DER as a SET, and their message digest
            // must be the content's hash.
            signed = signerInfo.ReadEncodedValue().ToArray();
            signed[0] = 0x31;
            var attributes = new AsnReader(signed, AsnEncodingRules.DER).ReadSetOf();
            byte[]? digest = null;
            while (attributes.HasData)
            {
                var attribute = attributes.ReadSequence();
                if (attribute.ReadObjectIdentifier() == "1.2.840.113549.1.9.4")
                {
                    digest = attribute.ReadSetOf().ReadOctetString();
                }
            }
            if (digest == null || !digest.AsSpan().SequenceEqual(ComputeHash(hash, expectedContent)))
            {
                return null;
            }
        }
        signerInfo.ReadSequence();
        var signature = signerInfo.ReadOctetString();
        return certificates.FirstOrDefault(c =>
            c.GetRSAPublicKey()?.VerifyData(signed, signature, hash, RSASignaturePadding.Pkcs1) == true ||
            c.GetECDsaPublicKey()?.VerifyData(signed, signature, hash, DSASignatureFormat.Rfc3279DerSequence) == true);
    }

    private static byte[] ComputeHash(HashAlgorithmName hash, byte[] data) =>
        hash == HashAlgorithmName.SHA384 ? SHA384.HashData(data)
        : hash == HashAlgorithmName.SHA512 ? SHA512.HashData(data)
        : hash == HashAlgorithmName.SHA1 ? SHA1.HashData(data)
        : SHA256.HashData(data);
}
