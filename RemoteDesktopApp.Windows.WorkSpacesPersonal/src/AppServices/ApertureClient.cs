/*
 * Fetches feedback form templates over HTTP GET, passing the lookup values as request headers, and
 * posts completed forms as UTF-8 JSON. Parsed templates are cached in memory per category, name,
 * version and locale for the life of the instance. Both calls log and then return null or false
 * when the request fails, times out, is cancelled or gets a non-success status, so callers never
 * see transport exceptions. The "en_US" locale default is applied in two places, the GET header
 * and BuildCacheKey, and the two must stay the same. Dispose disposes the HttpClient, including
 * one handed in through the internal constructor.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

#endregion

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
///     HTTP client for the Aperture feedback service.
///     Uses the rendering endpoint to fetch form templates (GET) and the
///     ingestion endpoint to submit feedback (POST). No authentication required.
/// </summary>
internal sealed class ApertureClient : IApertureClient
{
    /// <summary>
    ///     Reused settings for GET-path deserialization.
    /// </summary>
    private static readonly JsonSerializerOptions s_jsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    ///     Reused submit-path options. Same settings as <see cref="s_jsonOptions" /> plus the
    ///     submission response converter.
    /// </summary>
    private static readonly JsonSerializerOptions s_submitJsonOptions = new()
    {
        WriteIndented = false,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new ApertureSubmissionResponseConverter() }
    };

    /// <summary>
    /// Holds only non-null templates and never evicts them. Two concurrent misses on the same key
    /// both hit the network, and the later assignment wins.
    /// </summary>
    private readonly ConcurrentDictionary<string, FormTemplate> _formTemplateCache = new();

    private readonly ILogger _logger;
    private readonly HttpClient _httpClient;
    private readonly IApertureEndpointConfig _endpointConfig;
    /// <summary>
    /// Built once in the constructor as "wsp-windows/" plus the client version, and sent as the
    /// aperture-widget-version header on both GET and POST.
    /// </summary>
    private readonly string _widgetVersion;

    /// <summary>
    ///     Default constructor for DI — creates an <see cref="HttpClient" /> with a 15s timeout.
    /// </summary>
    public ApertureClient(ILogger logger, IApertureEndpointConfig endpointConfig)
        : this(logger, endpointConfig, CreateHttpClient())
    {
    }

    /// <summary>
    /// A request that runs past 15 seconds is cancelled by HttpClient. GetFormTemplateAsync and
    /// SubmitAsync catch that and return null or false.
    /// </summary>
    private static HttpClient CreateHttpClient() => new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>
    ///     Constructor that accepts a caller-owned <see cref="HttpClient" />.
    /// </summary>
    internal ApertureClient(ILogger logger, IApertureEndpointConfig endpointConfig, HttpClient httpClient)
    {
        // All three arguments are checked before any field is assigned, so a null argument throws
        // and no half-initialized client is created.
        ThrowIf.Argument.IsNull(logger);
        ThrowIf.Argument.IsNull(endpointConfig);
        ThrowIf.Argument.IsNull(httpClient);
        _logger = logger;
        _endpointConfig = endpointConfig;
        _httpClient = httpClient;
        _widgetVersion = $"wsp-windows/{ClientVersionHelper.GetClientVersion()}";
        _logger.Info(
            "[ApertureClient] Initialized — Mode: {Mode}, IngestionUrl: {Ingestion}, RenderingUrl: {Rendering}",
            _endpointConfig.Mode, _endpointConfig.IngestionUrl, _endpointConfig.RenderingUrl);
    }

    /// <summary>
    ///     GET the form template from the rendering endpoint.
    ///     Returns null on any transport failure, timeout, non-success status, or unparseable body.
    /// </summary>
    public async Task<FormTemplate> GetFormTemplateAsync(
        string category,
        string name,
        string version,
        string locale,
        CancellationToken cancellationToken = default)
    {
        // Locale is deliberately not validated here. A null or blank locale falls back to "en_US"
        // both in the cache key and in the header.
        ThrowIf.Argument.IsNullOrWhitespace(category);
        ThrowIf.Argument.IsNullOrWhitespace(name);
        ThrowIf.Argument.IsNullOrWhitespace(version);

        // Example: ("survey", "nps", "2", null) gives "survey|nps|2|en_US". That is the same key
        // as an explicit "en_US", so both calls share one cache entry.
        var cacheKey = BuildCacheKey(category, name, version, locale);
        // A hit returns the cached instance itself without any network call.
        if (_formTemplateCache.TryGetValue(cacheKey, out var cached))
        {
            _logger.Info("[ApertureClient] GetFormTemplate cache hit — Category: {Category}, Name: {Name}, Version: {Version}",
                category, name, version);
            return cached;
        }

        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, _endpointConfig.RenderingUrl);
            request.Headers.TryAddWithoutValidation("category", category);
            request.Headers.TryAddWithoutValidation("name", name);
            request.Headers.TryAddWithoutValidation("version", version);
            // This fallback must match the one in BuildCacheKey, or cached entries would be filed
            // under a different locale than the one fetched.
            request.Headers.TryAddWithoutValidation("locale", string.IsNullOrWhiteSpace(locale) ? "en_US" : locale);
            request.Headers.TryAddWithoutValidation("aperture-widget-version", _widgetVersion);

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Nothing is cached on a non-success status, so the next call for the same key retries
            // the request.
            if (!response.IsSuccessStatusCode)
            {
                var errorBody = await SafeReadBodyAsync(response, cancellationToken).ConfigureAwait(false);
                _logger.Warning("[ApertureClient] GetFormTemplate returned {Status} — Body: {Body}",
                    (int)response.StatusCode, errorBody);
                return null;
            }

            var json = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // A JSON body of literal null deserializes to null. It is returned but not cached.
            var template = JsonSerializer.Deserialize<FormTemplate>(json, s_jsonOptions);
            _logger.Info("[ApertureClient] GetFormTemplate succeeded — Category: {Category}, Name: {Name}, Version: {Version}, Questions: {Count}",
                category, name, version, template?.Questions.Count ?? 0);
            if (template != null)
            {
                _formTemplateCache[cacheKey] = template;
            }
            return template;
        }
        catch (Exception e)
        {
            // This catch also covers cancellation through cancellationToken, which is reported as
            // null rather than rethrown.
            _logger.Warning("[ApertureClient] GetFormTemplate threw — Url: {Url}, Error: {Error}",
                _endpointConfig.RenderingUrl, e.Message);
            return null;
        }
    }

    /// <summary>
    ///     POST the form to the ingestion endpoint. Logs on failure and returns false.
    /// </summary>
    public async Task<bool> SubmitAsync(Form form, CancellationToken cancellationToken = default)
    {
        ThrowIf.Argument.IsNull(form);

        // Serialization runs outside the try block, so a serialization exception reaches the
        // caller instead of becoming false.
        var payload = JsonSerializer.Serialize(form, s_submitJsonOptions);
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, _endpointConfig.IngestionUrl)
            {
                Content = new ByteArrayContent(Encoding.UTF8.GetBytes(payload))
            };
            // ByteArrayContent carries no media type of its own, so the JSON content type must be
            // set explicitly.
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            request.Headers.TryAddWithoutValidation("aperture-widget-version", _widgetVersion);

            using var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // The body is read before the status is checked, so both the success log and the
            // failure log can use it.
            var body = await SafeReadBodyAsync(response, cancellationToken).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                // The id is used only for logging. A success status returns true even when no id
                // can be parsed.
                var apertureId = TryParseId(body);
                _logger.Info("[ApertureClient] Submit succeeded — Category: {Category}, Name: {Name}, Id: {Id}",
                    form.Category, form.Name, apertureId ?? "(unparsed)");
                return true;
            }

            _logger.Warning("[ApertureClient] Submit returned {Status} — Category: {Category}, Name: {Name}, Body: {Body}",
                (int)response.StatusCode, form.Category, form.Name, body);
            return false;
        }
        catch (Exception e)
        {
            _logger.Warning("[ApertureClient] Submit threw — Url: {Url}, Error: {Error}",
                _endpointConfig.IngestionUrl, e.Message);
            return false;
        }
    }

    /// <summary>
    ///     Compose the in-memory cache key from the (category, name, version, locale) tuple,
    ///     separated by pipes.
    /// </summary>
    private static string BuildCacheKey(string category, string name, string version, string locale)
    {
        var normalizedLocale = string.IsNullOrWhiteSpace(locale) ? "en_US" : locale;
        return $"{category}|{name}|{version}|{normalizedLocale}";
    }

    /// <summary>
    /// Any read failure, including cancellation, is swallowed and replaced with a placeholder, so a
    /// bad body never hides the status code being logged.
    /// </summary>
    private static async Task<string> SafeReadBodyAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            return await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            return "(body unavailable)";
        }
    }

    /// <summary>
    /// Returns null for an empty body, invalid JSON, a root that is not an object (TryGetProperty
    /// throws and is caught), or an "id" that is not a string, such as the number 42.
    /// </summary>
    private static string TryParseId(string body)
    {
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }
        try
        {
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("id", out var idElement) &&
                idElement.ValueKind == JsonValueKind.String)
            {
                return idElement.GetString();
            }
        }
        catch
        {
            // ignore — caller just doesn't get the reference id
        }
        return null;
    }

    /// <inheritdoc />
    public void Dispose() => _httpClient?.Dispose();
}
