/*
 * Picks one login message from a locale-keyed dictionary, trying progressively looser locale
 * matches before falling back to en_US and then to any non-blank message. All key comparisons
 * ignore case, and blank values count as missing, so a lookup moves on to the next step instead of
 * returning whitespace. Null is returned only for a null or empty dictionary or one whose values
 * are all blank.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Helpers;

internal static class LoginMessageResolver
{
    private const string DefaultFallbackLocale = "en_US";

    /// <summary>
    /// Resolves a login message from the messages dictionary using locale fallback chain:
    ///   1. Exact match (e.g., "de_DE")
    ///   2. Alternative separator match (e.g., "de-DE")
    ///   3. Language-only match (e.g., "de" or "de_*")
    ///   4. Default fallback ("en_US")
    ///   5. First available message
    /// </summary>
    public static string? Resolve(IReadOnlyDictionary<string, string>? messages, string? locale)
    {
        if (messages == null || messages.Count == 0)
        {
            return null;
        }

        // A blank locale skips the locale steps and goes straight to the en_US fallback.
        if (!string.IsNullOrWhiteSpace(locale))
        {
            // 1. Exact match
            // 2. Alternative separator match
            foreach (var candidate in BuildLocaleCandidates(locale))
            {
                if (TryGetNonEmpty(messages, candidate, out var value))
                {
                    return value;
                }
            }

            // 3. Language-only match (e.g., "de" matches "de_DE" or "de")
            var language = locale.Split('-', '_')[0];
            if (!string.IsNullOrEmpty(language))
            {
                // The first match in dictionary enumeration order wins, so when several regional
                // keys share a language, the dictionary decides which one is returned.
                foreach (var kvp in messages)
                {
                    if ((kvp.Key.StartsWith(language + "_", StringComparison.OrdinalIgnoreCase) ||
                         kvp.Key.StartsWith(language + "-", StringComparison.OrdinalIgnoreCase) ||
                         kvp.Key.Equals(language, StringComparison.OrdinalIgnoreCase)) &&
                        !string.IsNullOrWhiteSpace(kvp.Value))
                    {
                        return kvp.Value;
                    }
                }
            }
        }

        // 4. Default fallback
        if (TryGetNonEmpty(messages, DefaultFallbackLocale, out var fallback))
        {
            return fallback;
        }

        // 5. First available
        foreach (var kvp in messages)
        {
            if (!string.IsNullOrWhiteSpace(kvp.Value))
            {
                return kvp.Value;
            }
        }

        return null;
    }

    private static IEnumerable<string> BuildLocaleCandidates(string locale)
    {
        yield return locale;

        if (locale.Contains('-'))
        {
            yield return locale.Replace('-', '_');
        }

        if (locale.Contains('_'))
        {
            yield return locale.Replace('_', '-');
        }
    }

    private static bool TryGetNonEmpty(IReadOnlyDictionary<string, string> messages, string key, out string value)
    {
        // Scans linearly instead of indexing, so matching ignores case whatever comparer the
        // dictionary was built with; cost grows with dictionary size.
        foreach (var kvp in messages)
        {
            if (kvp.Key.Equals(key, StringComparison.OrdinalIgnoreCase) &&
                !string.IsNullOrWhiteSpace(kvp.Value))
            {
                value = kvp.Value;
                return true;
            }
        }

        // The empty string only satisfies the out parameter; callers ignore it when the method
        // returns false.
        value = string.Empty;
        return false;
    }
}
