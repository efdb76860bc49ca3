namespace Amazon.CalmeNix.LogUploader.OnDemand;

/// <summary>
/// Configuration for on-demand log uploads. Values are set by the host application
/// before the first call to UploadAsync. All fields except LogDirectories and Identity have defaults.
/// </summary>
public sealed class OnDemandUploadConfig
{
    /// <summary>
    /// Additional directories to scan for eligible log files.
    /// Client-specific, supplied by the host application at runtime.
    /// </summary>
    public required IReadOnlyList<LogDirectoryConfig> LogDirectories { get; init; }

    /// <summary>
    /// Files not modified within this window are excluded.
    /// Default: 7 days.
    /// </summary>
    public TimeSpan MaxFileAge { get; init; } = TimeSpan.FromDays(7);

    /// <summary>
    /// Maximum total zip size in bytes. The zip is closed once this limit is reached.
    /// Default: 25 MB.
    /// </summary>
    public long MaxZipSizeBytes { get; init; } = 25 * 1024 * 1024;

    /// <summary>
    /// File extensions eligible for upload. Comparison is case-insensitive.
    /// Default: .log, .txt, .dmp
    /// </summary>
    public IReadOnlySet<string> IncludeExtensions { get; init; } =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".log", ".txt", ".dmp" };

    /// <summary>
    /// Log type string sent to the backend (e.g. "commslog", "client", "voice").
    /// Client-specific, supplied by the host application at runtime.
    /// </summary>
    public string LogType { get; init; } = "client";

    /// <summary>
    /// Identity supplied by the host application at runtime.
    /// DeviceId and OrganizationName are client-specific.
    /// </summary>
    public required IdentityConfig Identity { get; init; }

    /// <summary>
    /// A null Identity fails the DeviceId check through the null-conditional operator and does not
    /// throw a NullReferenceException.
    /// </summary>
    public void Validate()
    {
        if (MaxFileAge <= TimeSpan.Zero)
            throw new ArgumentException("MaxFileAge must be positive.");
        // A limit of 1 is allowed, and every archive then stops after its first file.
        if (MaxZipSizeBytes <= 0)
            throw new ArgumentException("MaxZipSizeBytes must be positive.");
        if (string.IsNullOrWhiteSpace(LogType))
            throw new ArgumentException("LogType must not be empty.");
        if (LogDirectories is null || LogDirectories.Count == 0)
            throw new ArgumentException("LogDirectories must not be null or empty.");
        if (string.IsNullOrWhiteSpace(Identity?.DeviceId))
            throw new ArgumentException("Identity.DeviceId must not be empty.");
        if (string.IsNullOrWhiteSpace(Identity?.OrganizationName))
            throw new ArgumentException("Identity.OrganizationName must not be empty.");
    }
}
