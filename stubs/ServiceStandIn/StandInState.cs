// Stand-in state: the in-memory records of the broker, sign-in, telemetry, feedback and crash-report
// services the client calls. Seeded from standin-data.json (organizations with their registration
// codes, aliases and auth methods; users with passwords; desktops; feedback templates) and reset to it
// by POST /standin/reset. Everything the stand-in receives is kept here for GET /standin/received.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

internal sealed class SeedData
{
    public List<OrgRecord> Organizations { get; set; } = new();
    public List<UserRecord> Users { get; set; } = new();
    public List<DesktopRecord> Desktops { get; set; } = new();
    public List<string> ComputeTypes { get; set; } = new();
    public List<string> RunningModes { get; set; } = new();
    public List<int> VolumeIncrementsGiB { get; set; } = new();
    public int StartSeconds { get; set; } = 1;
    public int TransitionSeconds { get; set; } = 2;
    public int TokenLifetimeSeconds { get; set; } = 3600;
    public int HeartbeatIntervalSeconds { get; set; } = 2;
    public int PollingIntervalSeconds { get; set; } = 5;
    public List<FeedbackTemplateRecord> FeedbackTemplates { get; set; } = new();
    public List<PortalStackRecord> PortalStacks { get; set; } = new();
}

internal sealed class OrgRecord
{
    public string OrgName { get; set; } = "";
    public string DirectoryId { get; set; } = "";
    public string DomainName { get; set; } = "";
    public List<string> RegistrationCodes { get; set; } = new();
    public List<string> ConnectionAliases { get; set; } = new();
    /// <summary>PASSWORD (the login page), SSO, DEVICE (device certificate).</summary>
    public List<string> AuthMethods { get; set; } = new();
    /// <summary>A method (PASSWORD) whose page Authenticate names as the fallback sign-in; null for none.</summary>
    public string? FallbackAuthMethod { get; set; }
    public JsonObject? Customization { get; set; }
}

internal sealed class UserRecord
{
    public string UserName { get; set; } = "";
    public string Password { get; set; } = "";
    public string OrgName { get; set; } = "";
    public List<string> Desktops { get; set; } = new();
}

internal sealed class DesktopRecord
{
    public string ResourceId { get; set; } = "";
    public string Name { get; set; } = "";
    public string State { get; set; } = "";
    public string ResourceType { get; set; } = "WORKSPACE";
    public string ComputeType { get; set; } = "";
    public string RunningMode { get; set; } = "";
    public int RootVolumeSizeInGiB { get; set; }
    public int UserVolumeSizeInGiB { get; set; }
    public string? IpAddress { get; set; }
    public string? OperatingSystemType { get; set; }
    public string? OperatingSystemName { get; set; }
    public string? CreationTime { get; set; }
    public List<string> Actions { get; set; } = new();
    public List<string> Protocols { get; set; } = new();

    /// <summary>While set, the desktop is in a passing state (STARTING, REBOOTING, ...) until then.</summary>
    public DateTimeOffset? BusyUntil { get; set; }
    public string? PendingAction { get; set; }
}

internal sealed class FeedbackTemplateRecord
{
    public string Category { get; set; } = "";
    public string Name { get; set; } = "";
    public string Version { get; set; } = "";
    public string Locale { get; set; } = "";
    public JsonObject Template { get; set; } = new();
}

internal sealed class PortalStackRecord
{
    public string Ref { get; set; } = "";
    public string StackName { get; set; } = "";
    public string OrgName { get; set; } = "";
    public string StackArn { get; set; } = "";
    public string DirectoryArn { get; set; } = "";
    public string UserPoolId { get; set; } = "";
    public string ClientId { get; set; } = "";
    public string Region { get; set; } = "";
    public string AccountId { get; set; } = "";
    public string ImageBuilder { get; set; } = "";
    public List<PortalFleetRecord> Fleets { get; set; } = new();
    public List<StorageConnectorRecord> StorageConnectors { get; set; } = new();
}

internal sealed class PortalFleetRecord
{
    public string FleetName { get; set; } = "";
    public string FleetType { get; set; } = "";
    public bool DesktopViewEnabled { get; set; }
    public List<PortalAppRecord> Applications { get; set; } = new();
}

internal sealed class PortalAppRecord
{
    public string Name { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string ExecutablePath { get; set; } = "";
}

internal sealed class StorageConnectorRecord
{
    public string Type { get; set; } = "";
    public List<string> Domains { get; set; } = new();
}

/// <summary>A portal sign-in: its cookie, CSRF token, chosen stack, streaming sessions and settings.</summary>
internal sealed class PortalSession
{
    public string Cookie { get; set; } = "";
    public string CsrfToken { get; set; } = "";
    public UserRecord User { get; set; } = null!;
    public PortalStackRecord? Stack { get; set; }
    public List<PortalUserSession> Sessions { get; } = new();
    public JsonArray RegionalSettings { get; set; } = new();
}

internal sealed class PortalUserSession
{
    public string SessionId { get; set; } = "";
    /// <summary>A fleet name, or the image builder's name.</summary>
    public string Target { get; set; } = "";
    public bool IsFleet { get; set; }
    public string FleetType { get; set; } = "";
    public DateTimeOffset ReadyAt { get; set; }
    public DateTimeOffset EndsAt { get; set; }
    public string DcvToken { get; set; } = "";
}

/// <summary>A broker sign-in session: made by GetAuthInfo, signed in by Authenticate.</summary>
internal sealed class BrokerSession
{
    public string SessionId { get; set; } = "";
    public OrgRecord Org { get; set; } = null!;
    public string? PkceCodeChallenge { get; set; }
    public string? Nonce { get; set; }
    public string? SsoState { get; set; }
    public UserRecord? User { get; set; }
    public string? AuthToken { get; set; }
    public DateTimeOffset TokenExpiry { get; set; }
    public string? AuthProvider { get; set; }
    public bool DeviceVerified { get; set; }
}

/// <summary>A one-use code handed out by the login page or the SSO page.</summary>
internal sealed class IssuedCode
{
    public string SessionId { get; set; } = "";
    public UserRecord User { get; set; } = null!;
    public string Kind { get; set; } = "";
}

internal sealed class StandInState
{
    private static readonly JsonSerializerOptions SeedOptions = new() { PropertyNameCaseInsensitive = true };

    private readonly string _dataPath;
    public object Gate { get; } = new();
    public SeedData Data { get; private set; } = new();
    public Dictionary<string, DesktopRecord> Desktops { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, BrokerSession> Sessions { get; } = new();
    public Dictionary<string, IssuedCode> IssuedCodes { get; } = new();
    /// <summary>Portal sign-ins by their session cookie value.</summary>
    public Dictionary<string, PortalSession> PortalSessions { get; } = new();
    /// <summary>SSO heartbeat sessions: heartbeat session id -> current session token.</summary>
    public Dictionary<string, string> HeartbeatTokens { get; } = new();
    /// <summary>Issued presigned upload ids -> the get-log-upload-url request that asked for them.</summary>
    public Dictionary<string, JsonObject> PendingUploads { get; } = new();
    /// <summary>Path -> (status, remaining count) set by POST /standin/fail.</summary>
    public Dictionary<string, (int Status, int Count)> Faults { get; } = new(StringComparer.OrdinalIgnoreCase);

    public List<JsonNode?> Metrics { get; } = new();
    public List<JsonObject> Uploads { get; } = new();
    public List<JsonObject> CrashReports { get; } = new();
    public List<JsonNode?> Feedback { get; } = new();
    public List<JsonObject> Heartbeats { get; } = new();
    public List<JsonObject> Actions { get; } = new();
    public List<JsonObject> PortalRequests { get; } = new();

    /// <summary>Secret that signs the presigned upload URLs; new on each start.</summary>
    public byte[] SigningKey { get; } = RandomNumberGenerator.GetBytes(32);

    /// <summary>The desktops' encryption key, sent as destinationEncryptionPublicKey.</summary>
    public RSA DesktopKey { get; } = RSA.Create(2048);

    public int TcpPort { get; }
    public int UdpPort { get; }

    public StandInState(string dataPath, int tcpPort, int udpPort)
    {
        _dataPath = dataPath;
        TcpPort = tcpPort;
        UdpPort = udpPort;
        Reset();
    }

    /// <summary>Drops everything received and issued, and reloads the data file.</summary>
    public void Reset()
    {
        lock (Gate)
        {
            Data = JsonSerializer.Deserialize<SeedData>(File.ReadAllText(_dataPath), SeedOptions) ?? new SeedData();
            Desktops.Clear();
            foreach (var desktop in Data.Desktops)
            {
                Desktops[desktop.ResourceId] = desktop;
            }
            Sessions.Clear();
            IssuedCodes.Clear();
            PortalSessions.Clear();
            HeartbeatTokens.Clear();
            PendingUploads.Clear();
            Faults.Clear();
            Metrics.Clear();
            Uploads.Clear();
            CrashReports.Clear();
            Feedback.Clear();
            Heartbeats.Clear();
            Actions.Clear();
            PortalRequests.Clear();
        }
    }

    public OrgRecord? FindOrgByCode(string? code) => code == null ? null : Data.Organizations.FirstOrDefault(o =>
        o.RegistrationCodes.Contains(code, StringComparer.OrdinalIgnoreCase) ||
        o.ConnectionAliases.Contains(code, StringComparer.OrdinalIgnoreCase));

    public OrgRecord? FindOrg(string? orgName) =>
        Data.Organizations.FirstOrDefault(o => string.Equals(o.OrgName, orgName, StringComparison.OrdinalIgnoreCase));

    public UserRecord? FindUser(OrgRecord org, string? userName) => Data.Users.FirstOrDefault(u =>
        string.Equals(u.OrgName, org.OrgName, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(u.UserName, userName, StringComparison.OrdinalIgnoreCase));

    /// <summary>The session whose auth token this is, if it is still valid.</summary>
    public BrokerSession? FindSignedIn(string? token) => token == null ? null : Sessions.Values.FirstOrDefault(s =>
        s.AuthToken == token && s.TokenExpiry > DateTimeOffset.UtcNow);

    /// <summary>Ends passing states whose time is up: the desktop is AVAILABLE again.</summary>
    public DesktopRecord Settle(DesktopRecord desktop)
    {
        if (desktop.BusyUntil is { } until && until <= DateTimeOffset.UtcNow)
        {
            desktop.BusyUntil = null;
            desktop.PendingAction = null;
            desktop.State = "AVAILABLE";
        }
        return desktop;
    }

    public static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(24))
        .Replace('+', '-').Replace('/', '_').TrimEnd('=');
}
