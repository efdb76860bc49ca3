using System.Web;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>What a <c>workspaces://</c> registration URI carries.</summary>
public sealed record RegistrationCodeUriData(string RegistrationCode, string? Username, string? MfaCode);

/// <summary>
/// Handles <c>workspaces://</c> launches. Two kinds arrive:
/// <list type="bullet">
/// <item>a registration URI, <c>workspaces://[username@]REGCODE[?MfaCode=CODE]</c>, which starts
/// the sign-in for that registration code;</item>
/// <item>the SSO callback the browser opens after sign-in,
/// <c>workspaces://ORG?AuthFlow=oauth&amp;SsoState=STATE&amp;SsoAuthCode=CODE</c>, whose details
/// go to the instance waiting for them.</item>
/// </list>
/// </summary>
public static class UriSchemeHandler
{
    private const string UriArgPrefix = "--uri";
    private const string SsoAuthFlowParam = "AuthFlow";
    private const string SsoAuthFlowValue = "oauth";
    private const string SsoStateParam = "SsoState";
    private const string SsoAuthCodeParam = "SsoAuthCode";
    private const string MfaCodeParam = "MfaCode";

    /// <summary>
    /// The URI in the raw arguments: <c>--uri URI</c>, <c>--uri=URI</c> or a bare
    /// <c>workspaces://</c> argument; the first one wins. Null when there is none.
    /// </summary>
    public static string? ExtractUriArgument(string[] args)
    {
        for (var i = 0; i < args.Length; i++)
        {
            var a = args[i];
            if (a.Equals(UriArgPrefix, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                return args[i + 1];
            if (a.StartsWith(UriArgPrefix + "=", StringComparison.OrdinalIgnoreCase))
                return a[(UriArgPrefix.Length + 1)..].Trim('"');
            if (a.StartsWith(ApplicationConstants.WorkspacesUriScheme, StringComparison.OrdinalIgnoreCase))
                return a;
        }
        return null;
    }

    /// <summary>True for the SSO callback: a query with <c>AuthFlow=oauth</c> and a non-blank <c>SsoState</c>.</summary>
    public static bool IsSsoCallback(string? uri)
    {
        var query = Query(uri);
        return query is not null
            && string.Equals(query[SsoAuthFlowParam], SsoAuthFlowValue, StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(query[SsoStateParam]);
    }

    /// <summary>
    /// Reads a registration URI. Null when the URI is not a <c>workspaces://</c> URI, is an SSO
    /// callback, or names no registration code.
    /// </summary>
    public static RegistrationCodeUriData? ParseRegistrationCodeUri(string uri)
    {
        if (!uri.StartsWith(ApplicationConstants.WorkspacesUriScheme, StringComparison.OrdinalIgnoreCase) || IsSsoCallback(uri))
        {
            return null;
        }

        // The authority is taken by hand: a registration code holds a '+', which System.Uri
        // does not take in a host name.
        var rest = uri[ApplicationConstants.WorkspacesUriScheme.Length..];
        var end = rest.IndexOfAny(['/', '?', '#']);
        var authority = end < 0 ? rest : rest[..end];
        var at = authority.LastIndexOf('@');
        var username = at < 0 ? null : Uri.UnescapeDataString(authority[..at]);
        var code = Uri.UnescapeDataString(authority[(at + 1)..]).Trim();
        if (code.Length == 0)
        {
            return null;
        }

        return new RegistrationCodeUriData(
            code,
            string.IsNullOrWhiteSpace(username) ? null : username,
            Query(uri)?[MfaCodeParam]);
    }

    /// <summary>
    /// Sends an SSO callback's details to the sign-in page waiting for them, through the pipe
    /// named after the callback's OAuth state. False when the URI is no callback or the details
    /// could not be delivered.
    /// </summary>
    public static async Task<bool> TryHandleSsoCallbackAsync(string uri, ILogger logger)
    {
        if (!IsSsoCallback(uri))
        {
            logger.Warning("[UriSchemeHandler] Not an SSO callback URI");
            return false;
        }

        var query = Query(uri)!;
        var details = new SSOAuthenticationDetails
        {
            State = query[SsoStateParam]!,
            Token = query[SsoAuthCodeParam] ?? string.Empty,
        };
        try
        {
            using var client = new SecureNamedPipeClient<SSOAuthenticationDetails, bool>(details.State, logger);
            await client.ConnectAsync().ConfigureAwait(false);
            var accepted = await client.SendAsync(details).ConfigureAwait(false);
            logger.Info("[UriSchemeHandler] SSO callback delivered, accepted={Accepted}", accepted);
            return accepted;
        }
        catch (Exception ex)
        {
            logger.Error("[UriSchemeHandler] SSO callback could not be delivered: {ErrorType} {ErrorMessage}", ex.GetType().Name, ex.Message);
            return false;
        }
    }

    private static System.Collections.Specialized.NameValueCollection? Query(string? uri)
    {
        var q = uri?.IndexOf('?') ?? -1;
        return q < 0 ? null : HttpUtility.ParseQueryString(uri![q..]);
    }
}
