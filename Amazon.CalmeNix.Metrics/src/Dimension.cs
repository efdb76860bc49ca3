/*
 * Defines string constants to use as dimension keys in the string-to-string maps that metric
 * points carry; the class holds no state and no logic. The internal pipeline does not read these
 * constants. For several of them it uses equal string literals instead: Operation, SessionId,
 * ErrorCode, Reason, ExceptionType, ExceptionMessage, DedupeCount and the other keys matched by
 * the throttle key. Changing one of those values would split keys that currently line up.
 */
namespace Amazon.CalmeNix.Metrics;

/// <summary>
/// Well-known dimension names used in WorkSpaces client metrics.
/// </summary>
public static class Dimension
{
    public const string Program = "Program";
    public const string Instance = "Instance";
    public const string DeviceId = "DeviceId";
    public const string ClientUserId = "ClientUserId";
    /// <summary>
    /// The value's casing (HostOS) differs from the member name; the value, not the name, becomes
    /// the key.
    /// </summary>
    public const string HostOs = "HostOS";
    public const string HostOsVersion = "HostOSVersion";
    public const string Is64BitClient = "Is64BitClient";
    public const string Marketplace = "Marketplace";
    /// <summary>
    /// MetricsSink adds this key with the operation name only when the dimension provider has not
    /// already supplied it, and caller dimensions may still overwrite it.
    /// </summary>
    public const string Operation = "Operation";
    /// <summary>
    /// SessionId is one of the nine dimensions in UniqueMetricKey, so identical throttled metrics
    /// from different sessions are deduplicated separately.
    /// </summary>
    public const string SessionId = "SessionId";
    public const string DcvSessionId = "DcvSessionId";
    public const string ResourceId = "ResourceId";
    public const string DirectoryId = "DirectoryId";
    public const string OrgName = "OrgName";
    public const string ProtocolName = "ProtocolName";
    public const string ResourceType = "ResourceType";
    public const string LoginType = "LoginType";
    public const string AuthProvider = "AuthProvider";
    public const string ProxyType = "ProxyType";
    public const string SupportsBPV2 = "SupportsBPV2";
    public const string UsesBPV2 = "UsesBPV2";
    /// <summary>
    /// ErrorCode, Reason, ResourceType, ResourceId, DirectoryId, AuthProvider and ProtocolName also
    /// feed UniqueMetricKey; a point missing any of them is keyed as if that dimension held an
    /// empty string.
    /// </summary>
    public const string ErrorCode = "ErrorCode";
    public const string Reason = "Reason";
    public const string Experience = "Experience";
    /// <summary>
    /// With no exception classifier, TimedOperation.SetException sets this key to the exception's
    /// short type name and ExceptionMessage to its message; ExceptionMessage is also part of the
    /// throttle key.
    /// </summary>
    public const string ExceptionType = "ExceptionType";
    public const string ExceptionMessage = "ExceptionMessage";
    public const string ExceptionSource = "ExceptionSource";
    public const string ExceptionMethodName = "ExceptionMethodName";
    public const string ExceptionFileName = "ExceptionFileName";
    public const string ExceptionFileLineNumber = "ExceptionFileLineNumber";
    public const string ExceptionFileColumnNumber = "ExceptionFileColumnNumber";
    public const string ExceptionStackTrace = "ExceptionStackTrace";
    public const string InnerExceptionType = "InnerExceptionType";
    public const string InnerExceptionMessage = "InnerExceptionMessage";
    public const string ProtocolDisconnectCode = "ProtocolDisconnectCode";
    public const string AppDisconnectAction = "AppDisconnectAction";
    public const string ProtocolVersion = "ProtocolVersion";
    public const string Reconnect = "Reconnect";
    public const string StreamingPort = "StreamingPort";
    public const string StreamingTransportType = "StreamingTransportType";
    public const string StreamingHostname = "StreamingHostname";
    public const string StreamingGatewayType = "StreamingGatewayType";
    public const string StreamingIpVersion = "StreamingIpVersion";
    public const string NetworkType = "NetworkType";
    public const string Rtt = "Rtt";
    public const string ScreenSize = "ScreenSize";
    public const string FrameRate = "FrameRate";
    public const string Cpu = "Cpu";
    public const string Memory = "Memory";
    public const string Gpu = "Gpu";
    /// <summary>
    /// ThrottleTracker writes this key itself. A point that opens a throttle window gets 0. The
    /// point emitted when the window expires gets one less than the number of later duplicates held
    /// back in that window.
    /// </summary>
    public const string DedupeCount = "DedupeCount";
    public const string RegCode = "RegCode";
    public const string TargetGateway = "TargetGateway";
    public const string SucceededTargetGateway = "SucceededTargetGateway";
    public const string FailedTargetGateways = "FailedTargetGateways";
    public const string FailedTargetGatewaysCount = "FailedTargetGatewaysCount";
    public const string ComponentName = "ComponentName";
    public const string Count = "Count";
    public const string Method = "Method";
    public const string Url = "Url";
    public const string IsAutomatic = "IsAutomatic";
    public const string ConnectionStep = "ConnectionStep";
    public const string Value = "Value";
    public const string UrlLoadTime = "UrlLoadTime";
    public const string InternetIndicatorUrl = "InternetIndicatorUrl";

    // Download / retry dimensions
    public const string IsResume = "IsResume";
    public const string BytesAlreadyDownloaded = "BytesAlreadyDownloaded";
    public const string TotalAttempts = "TotalAttempts";
    public const string FailureCategory = "FailureCategory";
    public const string AttemptNumber = "AttemptNumber";
    public const string RetryReason = "RetryReason";
    public const string RetryDelayMs = "RetryDelayMs";
    public const string MsiExitCode = "MsiExitCode";

    // Performance / lifecycle dimensions
    public const string IdleCpu = "IdleCpu";
    public const string SwitchTrigger = "SwitchTrigger";
    /// <summary>
    /// Unlike the PascalCase values around it, this value is lower snake case, so any key
    /// comparison must use it exactly.
    /// </summary>
    public const string LauncherHomeRegion = "launcher_home_region";
    public const string ClientExperience = "ClientExperience";
}
