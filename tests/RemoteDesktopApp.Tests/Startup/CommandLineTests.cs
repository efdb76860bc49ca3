/*
 * Checks that CommandLineParser.Parse turns a launcher-style argument list into the options the
 * program reads. It also checks that malformed lists fail with CommandLineParseException rather
 * than yielding partial options.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.CommandLine;

namespace RemoteDesktopApp.Tests.Startup;

public class CommandLineTests
{
    [Fact]
    public void TheOptionsTheProgramReadsComeOutOfParseAndThePassThroughArgsSatisfyTheSdk()
    {
        // As the classic launcher hands a launch over: its arguments, then its marker.
        var options = CommandLineParser.Parse(
            ["--log-level", "verbose", "--metric-app-name=Beta", "--uri", "workspaces://wsiad+ABC", "--", "--Fullscreen=true", "--launched-by=launcher"]);

        Assert.Equal((LogLevel.Verbose, "Beta", "workspaces://wsiad+ABC"), (options.LogLevel, options.MetricAppName, options.LaunchTarget));
        // Of the two arguments after "--", only --Fullscreen=true comes back as pass-through; the
        // launcher's --launched-by marker is not in the list.
        Assert.Equal(["--Fullscreen=true"], options.PassThroughArgs);
        // Validate must accept the pass-through list as it stands; a throw here fails the test.
        DcvWpf.DcvArgumentValidator.Validate(options.PassThroughArgs);
    }

    [Theory]
    [InlineData("--bogus=1")]
    [InlineData("--metric-app-name", "--log-level", "Info")]
    [InlineData("--log-level=loud")]
    [InlineData("workspaces://a", "workspaces://b")]
    public void AnUnknownOptionAMissingOrBadValueOrASecondTargetIsAParseError(params string[] args)
    {
        Assert.Throws<CommandLineParseException>(() => CommandLineParser.Parse(args));
    }
}
