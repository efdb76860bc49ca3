/*
 * String names for client operations, covering registration, authentication, resource actions,
 * portal API calls, file transfer, page loads and status checks. All of them are const, so their
 * values are compiled into the code that reads them. Changing a value means recompiling every
 * caller, including callers in other assemblies. Most values equal their member names, with the
 * exceptions noted below.
 */
using System.Diagnostics.CodeAnalysis;

namespace EUCRemoteDesktopLib.Models;

/// <summary>
/// Coverage tools skip this class because it holds only constants.
/// </summary>
[ExcludeFromCodeCoverage]
public static class Operation
{
    public const string GetAuthInfo = "GetAuthInfo";
    public const string Authenticate = "Authenticate";
    public const string DeviceAuth = "DeviceAuth";
    public const string GetResources = "GetResources";
    public const string Connect = "Connect";
    public const string StartConnect = "StartConnect";
    public const string AllocateResource = "AllocateResource";
    public const string GetHeartbeatInfo = "GetHeartbeatInfo";
    public const string ReportHeartbeat = "ReportHeartbeat";
    public const string DescribeClientCustomization = "DescribeClientCustomization";
    public const string Registration = "Registration";
    public const string SessionProvision = "SessionProvision";
    public const string Streaming = "Streaming";
    public const string Session = "Session";
    /// <summary>
    /// The value is "Ssig", which differs in case from the upper case member name. An exact match
    /// has to use "Ssig".
    /// </summary>
    public const string SSIG = "Ssig";
    public const string PrepareResource = "PrepareResource";
    public const string FallbackLoginRequired = "FallbackLoginRequired";
    public const string Reboot = "Reboot";
    public const string Rebuild = "Rebuild";
    public const string Terminate = "Terminate";
    /// <summary>
    /// The value "ChangeComputeType" is longer than the member name.
    /// </summary>
    public const string ChangeCompute = "ChangeComputeType";
    /// <summary>
    /// The value "IncreaseVolumeSize" is longer than the member name.
    /// </summary>
    public const string IncreaseVolume = "IncreaseVolumeSize";
    public const string ModifyRunningMode = "ModifyRunningMode";
    public const string HealthCheck = "HealthCheck";
    public const string Heartbeat = "Heartbeat";
    public const string DnsLookup = "DnsLookup";
    public const string ConnectionAlias = "ConnectionAlias";
    public const string Application = "Application";
    public const string MenuClick = "MenuClick";
    public const string WebView2Initialization = "WebView2Initialization";
    public const string WebView2StateCheck = "WebView2StateCheck";
    public const string WdPageLoad = "WdPageLoad";
    public const string SoftBlockPageLoad = "SoftBlockPageLoad";
    public const string SmartCardCertificateSelect = "SmartCardCertificateSelect";
    /// <summary>
    /// The portal API names repeat each gateway method name behind the PhotonPortalApi prefix.
    /// GetCertificate, for example, becomes PhotonPortalApiGetCertificate.
    /// </summary>
    public const string PhotonPortalApiLaunchUserSession = "PhotonPortalApiLaunchUserSession";
    public const string PhotonPortalApiDescribeUserSession = "PhotonPortalApiDescribeUserSession";
    public const string PhotonPortalApiGetCatalog = "PhotonPortalApiGetCatalog";
    public const string PhotonPortalApiGetSessions = "PhotonPortalApiGetSessions";
    public const string PhotonPortalApiEndSession = "PhotonPortalApiEndSession";
    public const string PhotonPortalApiGetStack = "PhotonPortalApiGetStack";
    public const string PhotonPortalApiGetCertificate = "PhotonPortalApiGetCertificate";
    public const string PhotonPortalApiGetStorageConnectors = "PhotonPortalApiGetStorageConnectors";
    public const string PhotonPortalApiPersistRegionalSettings = "PhotonPortalApiPersistRegionalSettings";
    public const string PhotonPortalApiGetUserPoolClient = "PhotonPortalApiGetUserPoolClient";
    public const string PhotonPortalApiGetUserPoolAssignments = "PhotonPortalApiGetUserPoolAssignments";

    public const string FileTransferUploadFile = "FileTransferUploadFile";
    public const string FileTransferDownloadFile = "FileTransferDownloadFile";
    public const string FileTransferRenameFile = "FileTransferRenameFile";
    public const string FileTransferListFiles = "FileTransferListFiles";
    public const string FileTransferCreateFolder = "FileTransferCreateFolder";
    public const string ConnectAttempt = "ConnectAttempt";
    /// <summary>
    /// The values are spelled WdPageLoadTimout30Sec and WdPageLoadTimout90Sec. The member names
    /// differ, so code matching on the string must use those exact spellings.
    /// </summary>
    public const string WdPageLoad30Sec = "WdPageLoadTimout30Sec";
    public const string WdPageLoad90Sec = "WdPageLoadTimout90Sec";
    public const string WdUserAuth = "WdUserAuth";
    public const string UnifiedSignInPageLoad = "UnifiedSignInPageLoad";
    /// <summary>
    /// Unlike the Wd page names, these values equal their member names.
    /// </summary>
    public const string UnifiedSignInPageLoad30Sec = "UnifiedSignInPageLoad30Sec";
    public const string UnifiedSignInPageLoad60Sec = "UnifiedSignInPageLoad60Sec";
    public const string UnifiedSignInUserAuth = "UnifiedSignInUserAuth";
    public const string SSOAuthBringToFront = "SSOAuthBringToFront";

    public const string WorkSpacesStatus = "WorkSpacesStatus";
    public const string ExperienceSwitch = "ExperienceSwitch";

    public const string WebViewCssLoad = "WebViewCssLoad";
}
