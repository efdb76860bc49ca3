namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;

/// <summary>
/// Log severity levels.
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// Error messages for exceptions.
    /// </summary>
    Error,

    /// <summary>
    /// Warning messages for recoverable issues.
    /// </summary>
    Warning,

    /// <summary>
    /// Informational messages for general operations.
    /// </summary>
    Info,

    /// <summary>
    /// Debug-level messages for diagnostic information.
    /// </summary>
    Debug,

    /// <summary>
    /// Verbose-level messages for detailed tracing.
    /// </summary>
    Verbose
}
