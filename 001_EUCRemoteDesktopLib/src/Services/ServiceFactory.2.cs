using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Internal.Utils;
using EUCRemoteDesktopLib.Services.Impl;

namespace EUCRemoteDesktopLib.Services;

/// <summary>
/// Returns the result of signing a nonce with the device certificate, 
/// along with the PEM-encoded certificate chain.
/// </summary>
public class DeviceCertSignResult
{
    public string SignedNonce { get; set; } = string.Empty;
    public List<string> CertificateChainPem { get; set; } = new();
}

/// <summary>
/// A session history entry for the workspace self-service API.
/// </summary>
public class SessionHistoryEntry
{
    public string SessionId { get; set; } = string.Empty;
    /// <summary>
    /// Timestamp has no default, so an unset entry holds DateTime.MinValue.
    /// </summary>
    public DateTime Timestamp { get; set; }
}
