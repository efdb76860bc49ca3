/*
 * Checks internet reachability with one GET to the internet indicator endpoint of the region the
 * registration code resolves to, or to the default endpoint when none resolves. A response of any
 * status counts as reachable. A timeout or a request failure becomes an unreachable result with a
 * reason code. Every result carries the URL that was tried.
 */
using System.Net.Http;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Asks the registration region's internet indicator endpoint for a response; any HTTP answer
/// means the internet is reachable.
/// </summary>
public sealed class InternetReachabilityChecker : IInternetReachabilityChecker
{
    /// <summary>
    /// This client is shared by every instance. Its 5 second timeout surfaces as the
    /// TaskCanceledException caught below.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(5) };
    private readonly ILogger _logger;

    public InternetReachabilityChecker(ILogger logger)
    {
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        _logger = logger;
    }

    public async Task<InternetReachabilityResult> CheckAsync(string registrationCode)
    {
        var url = RegistrationCodeParser.ResolveRegion(registrationCode)?.InternetIndicatorEndpoint;
        if (string.IsNullOrWhiteSpace(url))
            url = Regions.DefaultInternetIndicatorEndpoint;

        try
        {
            // GetAsync does not throw on error statuses, so a 404 or a 500 still counts as
            // reachable. Reading only the headers returns without loading the body.
            using var response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            return new InternetReachabilityResult { IsReachable = true, InternetIndicatorUrl = url };
        }
        catch (TaskCanceledException)
        {
            return new InternetReachabilityResult { Reason = "TIMEOUT", InternetIndicatorUrl = url };
        }
        catch (HttpRequestException ex)
        {
            _logger.Warning("[InternetReachability] {Url} unreachable: {Message}", url, ex.Message);
            return new InternetReachabilityResult { Reason = "NO_INTERNET", InternetIndicatorUrl = url };
        }
    }
}
