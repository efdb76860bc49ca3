/*
 * Holds optional session attributes as nullable strings plus a BPV2 flag; Clear returns every one
 * of them to its default, null for the strings and false for UsesBPV2.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Snapshot of session attributes for MetricsService. Reset via <see cref="Clear"/>.
/// </summary>
public sealed class MetricsSessionState
{
    public string? Region { get; set; }
    public string? SessionId { get; set; }
    public string? DcvSessionId { get; set; }
    public string? ResourceId { get; set; }
    public string? DirectoryId { get; set; }
    public string? OrgName { get; set; }
    public string? ProtocolName { get; set; }
    public string? ResourceType { get; set; }
    public string? LoginType { get; set; }
    public string? AuthProvider { get; set; }
    public bool UsesBPV2 { get; set; }
    /// <summary>
    /// A property added to this class must also be reset here, or its value carries over into the
    /// next session after a reset.
    /// </summary>
    public void Clear()
    {
        Region = null;
        SessionId = null;
        DcvSessionId = null;
        ResourceId = null;
        DirectoryId = null;
        OrgName = null;
        ProtocolName = null;
        ResourceType = null;
        LoginType = null;
        AuthProvider = null;
        UsesBPV2 = false;
    }
}
