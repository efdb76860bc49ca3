using System;
using System.Web;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Adds the page locale to authentication URLs as a query parameter, so the authorize
/// page opens in the configured language.
/// </summary>
public static class AuthUrlLocalizer
{
    public const string LocaleQueryParameter = "locale";

    /// <summary>
    /// Appends/replaces the <c>locale</c> query parameter with the page locale for
    /// <paramref name="locale"/>. Returns <paramref name="url"/> unchanged when it cannot
    /// be parsed.
    /// </summary>
    public static string WithLocale(string url, string locale)
    {
        // Returns url as is, including null or whitespace, when either argument is blank.
        if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(locale))
        {
            return url;
        }

        try
        {
            var builder = new UriBuilder(url);
            var query = HttpUtility.ParseQueryString(builder.Query);
            // The indexer replaces an existing locale value rather than adding a duplicate key.
            query[LocaleQueryParameter] = ToPageLocale(locale);
            builder.Query = query.ToString();
            // AbsoluteUri re-escapes the URL, so the result can differ textually from the input
            // even apart from the locale. For example, UriBuilder adds an explicit default path.
            return builder.Uri.AbsoluteUri;
        }
        catch (Exception)
        {
            return url;
        }
    }

    // Page locales use an underscore separator while configured locales use a hyphen
    // (e.g. en_US vs en-US).
    public static string ToPageLocale(string locale)
    {
        // For example, " en-US " becomes "en_US". Only hyphens are converted, and the case is
        // kept.
        return locale.Trim().Replace('-', '_');
    }
}
