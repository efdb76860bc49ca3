// Stand-in for the streaming SDK's WPF library (DcvWpf): the library-wide logging hooks and version.
// Only the members the program uses; no rendering, no protocol.
namespace DcvWpf;

/// <summary>Receives every message the library logs; domain, exception and parameters may be null.</summary>
#nullable disable
public delegate void DcvLogHandler(
    DateTime time, LogLevel level, string domain, Exception exception, string message, object[] parameters);
#nullable restore

public enum LogLevel
{
    Critical,
    Warning,
    Info,
    Debug,
    Verbose,
}

/// <summary>Library-wide settings, set by the host before a session starts.</summary>
public static class Dcv
{
    /// <summary>Where the library's log messages go. Null drops them.</summary>
    public static DcvLogHandler? LogHandler { get; set; }

    /// <summary>The folder the host gives the library for its own log files.</summary>
    public static string? LogDirectory { get; set; }

    public static class LibraryInformation
    {
        /// <summary>The version of this library.</summary>
        public static Version? ClientVersion => typeof(Dcv).Assembly.GetName().Version;
    }

    internal static void Log(LogLevel level, string domain, Exception? exception, string message, params object[] parameters)
    {
        LogHandler?.Invoke(DateTime.UtcNow, level, domain, exception, message, parameters);
    }
}
