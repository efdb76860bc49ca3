using Amazon.CalmeNix.Generated;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Identifiers and defaults for the WorkSpaces Personal telemetry SDK integration.
/// </summary>
public static class TelemetryConstants
{
    /// <summary>LogManager key for the launcher logger.</summary>
    public const string LauncherLoggerId = "WorkSpacesPersonal";

    /// <summary>File name prefix for launcher log files (no prefix for legacy compat).</summary>
    public const string LauncherFileNamePrefix = "";

    /// <summary>File name prefix for per-resource (session) log files.</summary>
    public const string ResourceFileNamePrefix = "Resource";

    /// <summary>LogManager key for the DCV module logger.</summary>
    public const string DcvLoggerId = "DCV";

    /// <summary>File name prefix for DCV log files (no prefix for legacy compat).</summary>
    public const string DcvFileNamePrefix = "";

    /// <summary>Subfolder under the logs directory for DCV log files.</summary>
    public const string DcvLogsFolderName = "dcv";

    /// <summary>Legacy subfolder under the logs directory for DCV log files (kept for backwards compat).</summary>
    public const string LegacyDcvLogsFolderName = "WSP";

    /// <summary>Maximum size (bytes) of a single log file before rotation (1 MB).</summary>
    public const long DefaultFileSizeLimitBytes = 1_024_000L;

    /// <summary>Maximum number of rotated log files to retain (~240 MB total with 1 MB per file).</summary>
    public const int DefaultRetainedFileCountLimit = 240;

    /// <summary>Subfolder under AppDataFolder where log files are written.</summary>
    public const string LogsFolderName = "logs";

    /// <summary>Subfolder under AppDataFolder for the upload store.</summary>
    public const string UploadStoreFolderName = "uploadstore";

    /// <summary>Key used for product version enrichment.</summary>
    public const string EnrichmentKeyVersion = "Version";

    /// <summary>Default minimum log level for all WorkSpaces Personal loggers.</summary>
    public static readonly LogLevel DefaultMinimumLevel = LogLevel.Info;

    /// <summary>Folder name under the roaming appdata for Amazon products.</summary>
    public const string BELLATIAFolderName = "Amazon Web Services";

    /// <summary>Folder name under the BELLATIA folder for WorkSpaces.</summary>
    public const string WorkSpacesFolderName = @"Amazon WorkSpaces";

    /// <summary>Configuration key for the product version.</summary>
    public const string ProductVersionConfigKey = "ProductVersion";

    /// <summary>Fallback when ProductVersion is not available.</summary>
    public const string UnknownProductVersion = "unknown";

    /// <summary>
    /// Windows Event Log source for client events.
    /// </summary>
    public const string EventLogSource = "Application";
}
