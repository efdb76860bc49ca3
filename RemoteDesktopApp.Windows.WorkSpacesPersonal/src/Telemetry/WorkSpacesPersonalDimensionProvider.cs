using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using System;
using System.Collections.Generic;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Platform-specific dimension provider for WorkSpaces Personal metrics.
/// Provides device identity, product identity, OS, architecture, proxy and WebView2 version dimensions,
/// plus session-level dimensions (Marketplace, SessionId, DCV SessionId, ResourceId, DirectoryId and others)
/// that are populated after a workspace session is established.
/// </summary>
public sealed class WorkSpacesPersonalDimensionProvider : IDimensionProvider
{
    private readonly IDeviceIdentity _device;
    private readonly IClientUserIdentity _clientUser;
    private readonly string _appVersion;
    private readonly ISettingsService _settings;
    private readonly MetricsSessionState _session;

    private readonly string _programName;

    private const string ProgramDimensionPrefix = "WorkSpacesWindows";
    private const string DefaultMetricAppName = "Client";

    /// <summary>
    /// Creates a dimension provider with the given application identity information.
    /// </summary>
    public WorkSpacesPersonalDimensionProvider(
        IDeviceIdentity device,
        IClientUserIdentity clientUser,
        string appVersion,
        ISettingsService settings,
        MetricsSessionState session,
        string metricAppName = null)
    {
        _device = device;
        _clientUser = clientUser;
        _appVersion = appVersion;
        _settings = settings;
        _session = session;
        // A null or empty app name gives "WorkSpacesWindowsClient".
        _programName = ProgramDimensionPrefix + (string.IsNullOrEmpty(metricAppName) ? DefaultMetricAppName : metricAppName);
    }

    // Web views take ~1s to load, we cache the result to avoid multiple calls over the course of the app's lifetime.
    private readonly Lazy<string> _webView2RuntimeVersion = new(() =>
    {
        try
        {
            var version = Microsoft.Web.WebView2.Core.CoreWebView2Environment.GetAvailableBrowserVersionString();
            return !string.IsNullOrEmpty(version) ? version : "not-installed";
        }
        catch
        {
            return "unavailable";
        }
    });

    /// <summary>
    /// Returns all current dimensions as key-value pairs, including
    /// static device/product info and per-session values (SessionId, ResourceId).
    /// </summary>
    public Dictionary<string, string> GetDimensions()
    {
        var dimensions = new Dictionary<string, string>
        {
            // Static device dimensions
            ["Program"] = _programName,
            ["Instance"] = _appVersion,
            ["DeviceId"] = _device.GetDeviceUUID(),
            ["ClientUserId"] = _clientUser.GetClientUserId(),
            ["HostOS"] = "Windows",
            ["HostOSVersion"] = Environment.OSVersion.Version.ToString(),
            ["Is64BitClient"] = Environment.Is64BitProcess.ToString().ToLower(),// to sync with Client SDK
            ["SupportsBPV2"] = "1",
            ["ClientExperience"] = "Modern",
        };

        // Session dimensions
        if (_session.Region != null) dimensions["Marketplace"] = _session.Region;
        // Session values are added only once set, so before a session exists these keys are absent
        // rather than empty.
        if (_session.SessionId != null) dimensions["SessionId"] = _session.SessionId;
        if (_session.DcvSessionId != null) dimensions["DcvSessionId"] = _session.DcvSessionId;
        if (_session.ResourceId != null) dimensions["ResourceId"] = _session.ResourceId;
        if (_session.DirectoryId != null) dimensions["DirectoryId"] = _session.DirectoryId;
        if (_session.OrgName != null) dimensions["OrgName"] = _session.OrgName;
        if (_session.ProtocolName != null) dimensions["ProtocolName"] = _session.ProtocolName;
        if (_session.ResourceType != null) dimensions["ResourceType"] = _session.ResourceType;
        if (_session.LoginType != null) dimensions["LoginType"] = _session.LoginType;
        if (_session.AuthProvider != null) dimensions["AuthProvider"] = _session.AuthProvider;
        // Always present, defaulting to "0" before a session sets it.
        dimensions["UsesBPV2"] = _session.UsesBPV2 ? "1" : "0";
        // Proxy settings
        var proxySettings = _settings.GetConnectionSettings();
        // Read on every call so a proxy change shows up in the next set of dimensions.
        dimensions["ProxyType"] = proxySettings.ProxyType.ToString();

        // WebView2 runtime version.
        dimensions["WebView2EvergreenVersion"] = _webView2RuntimeVersion.Value;

        return dimensions;
    }
}
