/*
 * Loads theme CSS for the light or dark sign-in page through up to three tiers. First comes that
 * theme's remote URL, when both a client and a URL were given. Next is the matching file in the
 * local theme folder, then the last remote CSS this instance fetched for that theme. Each failed
 * tier's error is carried into the result, along with the tier that served. The public constructor
 * has no remote tier.
 */
using System.IO;
using System.Net.Http;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

/// <summary>
/// What <see cref="WebViewStyleLoader.LoadCssWithSourceAsync"/> found.
/// </summary>
internal sealed class CssLoadResult
{
    public bool IsSuccess { get; init; }
    public string Css { get; init; } = string.Empty;
    public CssLoadSource Source { get; init; }
    /// <summary>True when the CSS came from a later tier than the loader's first.</summary>
    public bool WasFallback { get; init; }
    public string? ErrorMessage { get; init; }
}

/// <summary>
/// Loads the sign-in page theme CSS along the chain of <see cref="CssLoadSource"/>: the region's
/// remote stylesheet when one is configured, then the bundled WebTheme file, then the last remote
/// CSS this loader fetched.
/// </summary>
internal sealed class WebViewStyleLoader
{
    private readonly HttpClient? _httpClient;
    private readonly string? _lightUrl;
    private readonly string? _darkUrl;
    private readonly string _localDirectory;
    private readonly ILogger _logger;
    /// <summary>
    /// Keyed by isDark and filled only by a successful remote fetch. Every access takes the lock,
    /// so concurrent loads on one instance do not corrupt it.
    /// </summary>
    private readonly Dictionary<bool, string> _remoteCache = new();

    public WebViewStyleLoader(ILogger logger)
        : this(null, null, null, null, logger)
    {
    }

    private WebViewStyleLoader(HttpClient? httpClient, string? lightUrl, string? darkUrl, string? localDirectory, ILogger logger)
    {
        _httpClient = httpClient;
        _lightUrl = lightUrl;
        _darkUrl = darkUrl;
        _localDirectory = string.IsNullOrEmpty(localDirectory)
            ? Path.Combine(AppContext.BaseDirectory, "WebTheme")
            : localDirectory;
        _logger = logger;
    }

    /// <summary>
    /// An empty local directory means the WebTheme folder beside the program.
    /// </summary>
    public static WebViewStyleLoader CreateWithRemoteUrls(HttpClient httpClient, string lightUrl, string darkUrl, string localDirectory, ILogger logger)
        => new(httpClient, lightUrl, darkUrl, localDirectory, logger);

    public async Task<CssLoadResult> LoadCssWithSourceAsync(bool isDark)
    {
        string? remoteError = null;
        var remoteUrl = isDark ? _darkUrl : _lightUrl;
        // Without a client or a URL for this theme, the remote tier is skipped and no warning is
        // logged. A local hit is then not marked as a fallback.
        var hasRemote = _httpClient != null && !string.IsNullOrEmpty(remoteUrl);
        if (hasRemote)
        {
            try
            {
                var css = await _httpClient!.GetStringAsync(remoteUrl).ConfigureAwait(false);
                // Whitespace-only content counts as a failure and is not cached, so it cannot
                // replace earlier good CSS.
                if (!string.IsNullOrWhiteSpace(css))
                {
                    lock (_remoteCache) _remoteCache[isDark] = css;
                    return new CssLoadResult { IsSuccess = true, Css = css, Source = CssLoadSource.Remote };
                }
                remoteError = "Remote CSS was empty";
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // Only request failures and timeouts reach the next tier; any other exception
                // leaves the method.
                remoteError = ex.Message;
            }
            _logger.Warning($"[WebViewStyleLoader] Remote CSS failed ({remoteError}), trying local file");
        }

        var path = Path.Combine(_localDirectory, isDark ? ApplicationConstants.LocalDarkCssFileName : ApplicationConstants.LocalLightCssFileName);
        string? localError;
        try
        {
            var css = await File.ReadAllTextAsync(path).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(css))
                return new CssLoadResult { IsSuccess = true, Css = css, Source = CssLoadSource.LocalFile, WasFallback = hasRemote, ErrorMessage = remoteError };
            localError = $"{path} is empty";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            localError = ex.Message;
        }

        string? cached;
        // The cache serves only after both other tiers fail. For example, after one successful
        // remote fetch, a later load with the network down and the file missing returns that
        // earlier CSS with Source set to Cache.
        lock (_remoteCache) _remoteCache.TryGetValue(isDark, out cached);
        if (cached != null)
            return new CssLoadResult { IsSuccess = true, Css = cached, Source = CssLoadSource.Cache, WasFallback = true, ErrorMessage = localError };

        return new CssLoadResult
        {
            IsSuccess = false,
            Source = CssLoadSource.Failed,
            WasFallback = true,
            ErrorMessage = remoteError is null ? localError : $"{remoteError}; {localError}",
        };
    }
}
