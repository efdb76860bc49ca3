/*
 * Defines the uploader's configuration tree: a record root holding file-system, endpoint, identity
 * and timing groups plus the classifier and upload-enabled checker, with defaults for every
 * optional setting. Validate checks the rules in sequence and throws ArgumentException at the
 * first one broken, so a config is either accepted whole or rejected. LogUploaderBuilder fills in
 * the classifier and checker before calling Validate. The proxy group runs its own check, which
 * only applies to CustomProxy.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>Hierarchical configuration for LogUploader.</summary>
public sealed record LogUploaderConfig
{
    public required FileSystemConfig FileSystem { get; init; }
    public required EndpointConfig Endpoints { get; init; }
    public required IdentityConfig Identity { get; init; }
    /// <summary>
    /// Timing may be left out entirely; the default instance supplies every interval, mutex and
    /// circuit-breaker value.
    /// </summary>
    public TimingConfig Timing { get; init; } = new();
    /// <summary>
    /// These null! defaults fail Validate unless they are set. LogUploaderBuilder sets both through
    /// a with-expression before validating.
    /// </summary>
    public ILogTypeClassifier LogTypeClassifier { get; init; } = null!;
    public IUploadEnabledChecker UploadEnabledChecker { get; init; } = null!;

    /// <summary>
    /// Validates invariants the consumer cannot express through nullable types or init-only
    /// properties. Called once by LogUploaderBuilder.Build() before the service is constructed.
    /// </summary>
    public void Validate()
    {
        if (FileSystem.LogDirectories is null || FileSystem.LogDirectories.Count == 0)
            throw new ArgumentException("FileSystem.LogDirectories must not be null or empty.");

        if (string.IsNullOrEmpty(FileSystem.UploadStoreDirectory))
            throw new ArgumentException("FileSystem.UploadStoreDirectory must not be null or empty.");

        // Only lower bounds are checked here: zero or negative sizes and retention periods are
        // rejected, and any positive value is accepted.
        if (FileSystem.MaxFileSizeBytes <= 0)
            throw new ArgumentException("FileSystem.MaxFileSizeBytes must be greater than 0.");

        if (FileSystem.RetentionPeriodDays <= 0)
            throw new ArgumentException("FileSystem.RetentionPeriodDays must be greater than 0.");

        if (string.IsNullOrWhiteSpace(Identity.DeviceId))
            throw new ArgumentException("Identity.DeviceId must not be null, empty, or whitespace.");

        if (string.IsNullOrWhiteSpace(Identity.OrganizationName))
            throw new ArgumentException("Identity.OrganizationName must not be null, empty, or whitespace.");

        if (Endpoints.DiagnosticsEndpoints is null || Endpoints.DiagnosticsEndpoints.Count == 0)
            throw new ArgumentException("Endpoints.DiagnosticsEndpoints must not be null or empty.");

        if (Endpoints.Proxy is null)
            throw new ArgumentException("Endpoints.Proxy must not be null.");

        Endpoints.Proxy.Validate();

        if (Timing.UploadIntervalMs <= 0)
            throw new ArgumentException("Timing.UploadIntervalMs must be greater than 0.");

        // Equal values such as 300,000 and 300,000 pass, while a cap of 200,000 with an interval
        // of 300,000 throws.
        if (Timing.MaxUploadIntervalMs < Timing.UploadIntervalMs)
            throw new ArgumentException("Timing.MaxUploadIntervalMs must be >= Timing.UploadIntervalMs.");

        if (Timing.MutexTimeoutMs <= 0)
            throw new ArgumentException("Timing.MutexTimeoutMs must be greater than 0.");

        if (Timing.CircuitBreakerThreshold <= 0)
            throw new ArgumentException("Timing.CircuitBreakerThreshold must be greater than 0.");

        if (Timing.CircuitBreakerCooldownMs <= 0)
            throw new ArgumentException("Timing.CircuitBreakerCooldownMs must be greater than 0.");

        if (LogTypeClassifier is null)
            throw new ArgumentException("LogTypeClassifier must not be null.");

        if (UploadEnabledChecker is null)
            throw new ArgumentException("UploadEnabledChecker must not be null.");
    }
}

/// <summary>Log directories, upload store location, and file eligibility rules.</summary>
public sealed class FileSystemConfig
{
    public required IReadOnlyList<LogDirectoryConfig> LogDirectories { get; init; }
    public required string UploadStoreDirectory { get; init; }

    /// <summary>
    /// Entries must include the leading dot to match Path.GetExtension results. The default set
    /// ignores case, but a caller-supplied set uses whatever comparer it was built with.
    /// </summary>
    public IReadOnlySet<string> EligibleExtensions { get; init; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".log", ".txt" };

    /// <summary>
    /// FileArchiver appends this to a log file's name to form its marker name in the upload store,
    /// so app.log becomes app.log.stored.
    /// </summary>
    public string StoredFileTag { get; init; } = ".stored";
    /// <summary>
    /// 1,048,576 bytes is 1 MiB. FileEligibilityTracker skips files larger than this.
    /// </summary>
    public long MaxFileSizeBytes { get; init; } = 1_048_576;
    /// <summary>
    /// Files last written more than this many days ago are not offered for upload.
    /// </summary>
    public int RetentionPeriodDays { get; init; } = 10;
}

/// <summary>Presigned-URL endpoints, path, content type, and proxy settings.</summary>
public sealed class EndpointConfig
{
    public required IReadOnlyList<EndpointEntry> DiagnosticsEndpoints { get; init; }
    public string PresignedUrlPath { get; init; } = "/get-log-upload-url";
    public string UploadContentType { get; init; } = "application/octet-stream";

    /// <summary>
    /// Defaults to one shared instance whose ProxyType is SystemProxy, which passes proxy
    /// validation without an address or port.
    /// </summary>
    public LogUploaderProxySettings Proxy { get; init; } = LogUploaderProxySettings.SystemProxy;
}

/// <summary>Consumer identity - device ID and organization name sent with each upload request.</summary>
public sealed class IdentityConfig
{
    public required string DeviceId { get; init; }
    public required string OrganizationName { get; init; }
}

/// <summary>Poll interval, backoff cap, mutex settings, and circuit-breaker behaviour.</summary>
public sealed class TimingConfig
{
    /// <summary>
    /// The defaults are 300,000 ms (5 minutes) for the interval and 1,800,000 ms (30 minutes) for
    /// its maximum.
    /// </summary>
    public int UploadIntervalMs { get; init; } = 300_000;
    public int MaxUploadIntervalMs { get; init; } = 1_800_000;
    /// <summary>
    /// Passed to WindowsNamedMutexGuard as the mutex name, so processes configured with the same
    /// name exclude one another. The guard waits up to MutexTimeoutMs to acquire it.
    /// </summary>
    public string MutexName { get; init; } = "EUCLogUploaderMutex";
    public int MutexTimeoutMs { get; init; } = 3_000;
    public int CircuitBreakerThreshold { get; init; } = 10;
    /// <summary>
    /// The default cooldown of 14,400,000 ms is 4 hours.
    /// </summary>
    public int CircuitBreakerCooldownMs { get; init; } = 14_400_000;
}

/// <summary>Pairs a log directory with an optional explicit log type override.</summary>
public sealed class LogDirectoryConfig
{
    public required string Path { get; init; }
    public string? LogTypeOverride { get; init; }
}

/// <summary>A diagnostics endpoint entry - the base URL and its endpoint type.</summary>
public sealed class EndpointEntry
{
    public required string Url { get; init; }
    public EndpointType Type { get; init; }
}

/// <summary>Proxy configuration for the HttpClient.</summary>
public sealed record LogUploaderProxySettings
{
    public LogUploaderProxyType ProxyType { get; init; } = LogUploaderProxyType.SystemProxy;
    public string? ProxyAddress { get; init; }
    public string? ProxyPort { get; init; }

    /// <summary>Shared default using the system proxy settings.</summary>
    public static LogUploaderProxySettings SystemProxy { get; } = new() { ProxyType = LogUploaderProxyType.SystemProxy };

    internal void Validate()
    {
        // Only CustomProxy needs an address and port; every other type returns without checks.
        if (ProxyType != LogUploaderProxyType.CustomProxy)
            return;

        // Both fields must contain a non-whitespace character. ProxyAddress is checked first, so
        // when both are blank the error names ProxyAddress.
        if (string.IsNullOrWhiteSpace(ProxyAddress))
            throw new ArgumentException("ProxyAddress is required when ProxyType is CustomProxy.", nameof(ProxyAddress));

        if (string.IsNullOrWhiteSpace(ProxyPort))
            throw new ArgumentException("ProxyPort is required when ProxyType is CustomProxy.", nameof(ProxyPort));
    }
}
