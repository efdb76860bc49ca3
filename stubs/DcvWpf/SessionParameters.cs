// Stand-in for the streaming SDK's WPF library (DcvWpf): what the host hands to DcvSession.Start.
// Only the members the program uses; no rendering, no protocol.
namespace DcvWpf;

public enum TransportType
{
    WEBSOCKET,
    QUIC,
}

public enum GatewayType
{
    NLB,
    AGA,
}

public enum IpVersion
{
    Auto,
    IPv4,
    IPv6,
}

/// <summary>One address the session can be reached at.</summary>
public sealed class SessionEndpoint
{
    public string? Hostname { get; set; }
    public uint Port { get; set; }
    /// <summary>The TCP address a QUIC endpoint falls back to.</summary>
    public string? TcpHostname { get; set; }
    public uint TcpPort { get; set; }
    public TransportType Transport { get; set; }
    public string? GatewayAuthenticationToken { get; set; }
    public GatewayType GatewayType { get; set; }
    public IpVersion IpVersion { get; set; }
    public string RoutingPath { get; set; } = "";
}

public sealed class SessionParameters
{
    /// <summary>The first endpoint is the one connected to.</summary>
    public SessionEndpoint[] Endpoints { get; set; } = [];
    public string? SessionID { get; set; }
    public string? AuthenticationToken { get; set; }
    /// <summary>Called once when a started session ends, with the reason and whether the user asked to quit.</summary>
    public Action<DisconnectionReason, bool>? DisconnectedCallback { get; set; }
    /// <summary>Called with the time the server will close an idle session, or null when the warning is withdrawn.</summary>
    public Action<DateTime?>? IdleWarningCallback { get; set; }
    public SessionConfiguration Configuration { get; set; } = new();
    public IConfigurationPersistenceManager? ConfigurationPersistenceManager { get; set; }
    public IServiceCommands? ServiceCommandHandler { get; set; }
    public IWorkspaceInfoPresenter? WorkspaceInfoPresenter { get; set; }
    public IAboutPresenter? AboutPresenter { get; set; }
    public IFeedbackPresenter? FeedbackPresenter { get; set; }
    public IReadOnlyDictionary<string, string>? SessionInformation { get; set; }
    public string? UserGuideUrl { get; set; }
    public string? ContactSupportUrl { get; set; }
    public string? ContactSupportEmail { get; set; }
    public ITelemetry? Telemetry { get; set; }
}
