namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;

/// <summary>
/// The program's options from the command line, as <see cref="CommandLineParser"/> reads them.
/// The default instance stands for an empty command line.
/// </summary>
public sealed class CommandLineOptions
{
    /// <summary>
    /// The URI the program was launched with (<c>--uri</c> or a bare argument), for example a
    /// <c>workspaces://</c> registration or SSO-callback URI. Null when there is none.
    /// </summary>
    public string? LaunchTarget { get; init; }

    /// <summary>The level set with <c>--log-level</c>; Info when it is not given.</summary>
    public LogLevel LogLevel { get; init; } = LogLevel.Info;

    /// <summary>The <c>--metric-app-name</c> override of the metrics' Program dimension; null when not given.</summary>
    public string? MetricAppName { get; init; }

    /// <summary>
    /// The arguments after <c>--</c>, which are not the program's own and are handed to the
    /// streaming SDK as they are.
    /// </summary>
    public IReadOnlyList<string> PassThroughArgs { get; init; } = Array.Empty<string>();
}
