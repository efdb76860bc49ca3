namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;

/// <summary>
/// Thrown by <see cref="CommandLineParser.Parse"/> for an unknown option, a missing or invalid
/// value, or an unexpected argument.
/// </summary>
public sealed class CommandLineParseException : Exception
{
    public CommandLineParseException(string message)
        : base(message)
    {
    }
}
