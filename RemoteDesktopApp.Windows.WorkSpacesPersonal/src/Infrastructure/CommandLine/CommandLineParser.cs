namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;

/// <summary>
/// Reads the program's command line. Options take their value as <c>--name value</c> or
/// <c>--name=value</c> and are matched ignoring case:
/// <list type="bullet">
/// <item><c>--log-level Error|Warning|Info|Debug|Verbose</c></item>
/// <item><c>--metric-app-name NAME</c></item>
/// <item><c>--uri URI</c>, or the URI as a bare argument (how a browser starts the program)</item>
/// <item><c>--launched-by=launcher</c>, the marker the classic launcher appends when it hands a
/// launch over; it is accepted wherever it stands and has no effect here</item>
/// </list>
/// Everything after a <c>--</c> argument is not the program's own and goes to
/// <see cref="CommandLineOptions.PassThroughArgs"/> for the streaming SDK.
/// </summary>
public static class CommandLineParser
{
    private const string PassThroughSeparator = "--";
    private const string LogLevelOption = "--log-level";
    private const string MetricAppNameOption = "--metric-app-name";
    private const string UriOption = "--uri";
    private const string LaunchedByOption = "--launched-by";

    public static CommandLineOptions Parse(string[] args)
    {
        ArgumentNullException.ThrowIfNull(args);

        string? launchTarget = null;
        var logLevel = LogLevel.Info;
        string? metricAppName = null;
        var passThrough = new List<string>();

        for (var i = 0; i < args.Length; i++)
        {
            var arg = args[i];
            if (arg == PassThroughSeparator)
            {
                // The launcher's marker comes after the user's arguments, so it is taken here too.
                passThrough.AddRange(args.Skip(i + 1).Where(a => !a.Split('=')[0].Equals(LaunchedByOption, StringComparison.OrdinalIgnoreCase)));
                break;
            }

            if (!arg.StartsWith(PassThroughSeparator, StringComparison.Ordinal))
            {
                // A bare argument is the launch URI; only one may be given.
                launchTarget = launchTarget is null
                    ? arg
                    : throw new CommandLineParseException($"Unexpected argument '{arg}'.");
                continue;
            }

            var separator = arg.IndexOf('=');
            var name = separator < 0 ? arg : arg[..separator];
            string value;
            if (separator >= 0)
            {
                value = arg[(separator + 1)..];
            }
            else if (i + 1 < args.Length && !args[i + 1].StartsWith(PassThroughSeparator, StringComparison.Ordinal))
            {
                value = args[++i];
            }
            else
            {
                value = string.Empty;
            }

            if (!IsOwnOption(name))
            {
                throw new CommandLineParseException($"Unknown option '{name}'.");
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new CommandLineParseException($"Option '{name}' needs a value.");
            }

            if (name.Equals(LogLevelOption, StringComparison.OrdinalIgnoreCase))
            {
                logLevel = ParseLogLevel(value);
            }
            else if (name.Equals(MetricAppNameOption, StringComparison.OrdinalIgnoreCase))
            {
                metricAppName = value;
            }
            else if (name.Equals(UriOption, StringComparison.OrdinalIgnoreCase))
            {
                launchTarget = launchTarget is null
                    ? value.Trim('"')
                    : throw new CommandLineParseException($"Unexpected argument '{value}'.");
            }
        }

        return new CommandLineOptions
        {
            LaunchTarget = launchTarget,
            LogLevel = logLevel,
            MetricAppName = metricAppName,
            PassThroughArgs = passThrough,
        };
    }

    private static bool IsOwnOption(string name) =>
        name.Equals(LogLevelOption, StringComparison.OrdinalIgnoreCase)
        || name.Equals(MetricAppNameOption, StringComparison.OrdinalIgnoreCase)
        || name.Equals(UriOption, StringComparison.OrdinalIgnoreCase)
        || name.Equals(LaunchedByOption, StringComparison.OrdinalIgnoreCase);

    private static LogLevel ParseLogLevel(string value)
    {
        // Names only: Enum.TryParse alone would also take numbers such as "7".
        var match = Enum.GetNames<LogLevel>().FirstOrDefault(n => n.Equals(value, StringComparison.OrdinalIgnoreCase));
        return match is not null
            ? Enum.Parse<LogLevel>(match)
            : throw new CommandLineParseException(
                $"Invalid log level '{value}'; expected one of {string.Join(", ", Enum.GetNames<LogLevel>())}.");
    }
}
