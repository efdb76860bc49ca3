using Amazon.CalmeNix.Generated;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Static entry point for all telemetry module consumers.
/// Holds AppDataFolder and product version so callers don't need to pass them.
/// </summary>
public static class TelemetryHelper
{
    /// <summary>
    /// Static state shared by every caller; Initialize must run before any logger is requested.
    /// </summary>
    private static string _appDataFolder;
    private static string _productVersion;
    private static bool _initialized;

    /// <summary>Call once at application startup before any logger access.</summary>
    public static void Initialize(string appDataFolder, string productVersion)
    {
        _appDataFolder = appDataFolder ?? throw new System.ArgumentNullException(nameof(appDataFolder));
        // Null is allowed; the enrichment then records an empty version.
        _productVersion = productVersion;
        _initialized = true;
    }

    // ── Logger accessors ──

    /// <summary>Primary launcher and session-setup logger.</summary>
    public static Amazon.CalmeNix.ILogger GetLauncherLogger()
    {
        ThrowIfNotInitialized();
        var context = new LoggerContext(
            BuildLogDirectory(),
            TelemetryConstants.LauncherFileNamePrefix,
            TelemetryConstants.DefaultMinimumLevel,
            TelemetryConstants.DefaultFileSizeLimitBytes,
            BuildEnrichmentProperties(),
            TelemetryConstants.DefaultRetainedFileCountLimit,
            enableConsoleOutput: true);
        // GetOrCreate is keyed by logger id, so later calls reuse the existing logger.
        return Amazon.CalmeNix.LogManager.GetOrCreate(TelemetryConstants.LauncherLoggerId, context);
    }

    /// <summary>Logger for the DCV module.</summary>
    public static Amazon.CalmeNix.ILogger GetDcvLogger()
    {
        ThrowIfNotInitialized();
        var context = new LoggerContext(
            System.IO.Path.Combine(BuildLogDirectory(), TelemetryConstants.DcvLogsFolderName),
            TelemetryConstants.DcvFileNamePrefix,
            _activeLevel,
            TelemetryConstants.DefaultFileSizeLimitBytes,
            BuildEnrichmentProperties(),
            TelemetryConstants.DefaultRetainedFileCountLimit,
            enableConsoleOutput: false);
        return Amazon.CalmeNix.LogManager.GetOrCreate(TelemetryConstants.DcvLoggerId, context);
    }

    /// <summary>Updates the global minimum log level on all live loggers.</summary>
    public static void SetLogLevel(LogLevel level)
    {
        _activeLevel = level;
        // This creates the launcher logger if it does not exist yet and throws if Initialize has
        // not run.
        GetLauncherLogger().ChangeLevel(level);
        // The DCV logger is changed only if it already exists; otherwise it picks up _activeLevel
        // when created.
        Amazon.CalmeNix.LogManager.Get(TelemetryConstants.DcvLoggerId)?.ChangeLevel(level);
    }

    /// <summary>Per-resource (session) logger; shares the launcher logger.</summary>
    public static Amazon.CalmeNix.ILogger GetResourceLogger(string resourceGuid)
    {
        // resourceGuid is not used; session lines go to the launcher log files.
        return GetLauncherLogger();
    }

    /// <summary>
    /// Flushes and disposes every live logger.
    /// </summary>
    public static void DisposeAll()
    {
        Amazon.CalmeNix.LogManager.DisposeAll();
    }

    // ── Internal builders ──

    internal static System.Collections.Generic.List<EnrichmentProperty> BuildEnrichmentProperties()
    {
        return new System.Collections.Generic.List<EnrichmentProperty>
        {
            new EnrichmentProperty(TelemetryConstants.EnrichmentKeyVersion, _productVersion ?? string.Empty),
        };
    }

    internal static string BuildLogDirectory()
    {
        return System.IO.Path.Combine(_appDataFolder, TelemetryConstants.LogsFolderName);
    }

    private static void ThrowIfNotInitialized()
    {
        if (!_initialized)
        {
            throw new System.InvalidOperationException(
                $"{nameof(TelemetryHelper)}.{nameof(Initialize)} must be called before creating loggers.");
        }
    }

    /// <summary>Resets module state between unit tests so each test gets a clean static context.</summary>
    internal static void ResetForTesting()
    {
        _initialized = false;
        _appDataFolder = null;
        _productVersion = null;
        _activeLevel = TelemetryConstants.DefaultMinimumLevel;
    }

    /// <summary>
    /// Declared last but initialized with the other statics, before any method of the class runs.
    /// </summary>
    private static LogLevel _activeLevel = TelemetryConstants.DefaultMinimumLevel;
}
