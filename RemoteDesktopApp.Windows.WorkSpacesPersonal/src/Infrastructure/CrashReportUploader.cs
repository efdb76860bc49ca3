/*
 * Sends one crash report per Upload call as an HTTP POST to the crash endpoint of the region from
 * the current registration, or of the default region when none resolves. Upload builds a text body
 * of metadata lines plus the exception text and prefixes it with a header block carrying the
 * body's UTF-8 byte length. It posts the result synchronously through a short-lived HttpClient
 * configured from the proxy settings. Failures to resolve the region, device UUID or proxy fall
 * back to defaults. Errors and non-success statuses during the send are logged, not thrown.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Generated;
using ILogger = Amazon.CalmeNix.ILogger;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

internal sealed class CrashReportUploader : ICrashReportUploader
{
    private const string WindowsDeviceType = "YOUR_DEVICE_TYPE_ID";
    /// <summary>
    /// Bounds the blocking Send below; a timeout throws and lands in Upload's catch.
    /// </summary>
    private static readonly TimeSpan CrashUploadTimeout = TimeSpan.FromSeconds(5);

    private readonly IRegistrationStore _registrationStore;
    private readonly ISettingsService _settingsService;
    private readonly IDeviceIdentity _deviceIdentity;
    private readonly string _productVersion;
    private readonly ILogger? _logger;

    /// <summary>
    /// Creates a new crash report uploader.
    /// </summary>
    /// <param name="registrationStore">Registration store for resolving the current region.</param>
    /// <param name="settingsService">Settings service for proxy configuration.</param>
    /// <param name="deviceIdentity">Device identity for obtaining the device UUID (required).</param>
    /// <param name="productVersion">Application version string.</param>
    /// <param name="logger">Optional logger for diagnostic output. If null, no logging is performed.</param>
    public CrashReportUploader(
        IRegistrationStore registrationStore,
        ISettingsService settingsService,
        IDeviceIdentity deviceIdentity,
        string productVersion,
        ILogger? logger)
    {
        _registrationStore = registrationStore;
        _settingsService   = settingsService;
        _deviceIdentity    = deviceIdentity;
        // A null version is reported as "version:unknown" in the body.
        _productVersion    = productVersion ?? "unknown";
        _logger            = logger;
    }

    public void Upload(Exception exception, string errorDomain)
    {
        // Resolve the current region's upload endpoint.
        var region = ResolveCurrentRegion();
        // A null or empty endpoint means no request is attempted at all.
        string? endpoint = region.CrashReportServiceEndpoint;
        if (string.IsNullOrEmpty(endpoint))
        {
            // No endpoint for this region — skip the upload.
            _logger?.Warning("[CrashReportUploader] No endpoint configured -- skipping crash upload");
            return;
        }

        try
        {
            _logger?.Info("[CrashReportUploader] Uploading crash data to DET");

            string deviceUuid = ResolveDeviceUuid();
            // Milliseconds since the Unix epoch, truncated by the cast; 1.5 seconds past the epoch
            // gives 1500.
            long crashTimeUtc = (long)(DateTime.UtcNow - DateTime.UnixEpoch).TotalMilliseconds;
            string exceptionPayload = exception.ToString();
            string osBuild = $"{Environment.OSVersion.Platform} {Environment.OSVersion.Version}";

            string body = BuildBody(osBuild, errorDomain, region.MarketplaceId, region.EndpointRegion, crashTimeUtc, exceptionPayload);
            // Counts UTF-8 bytes, not characters, so non-ASCII exception text is measured
            // correctly; "é" counts as 2 here but 1 in string.Length.
            int contentLength = Encoding.UTF8.GetByteCount(body);
            // Header lines are separated by "\n", and a blank line divides them from the body that
            // the length describes.
            string requestData = $"MFBS/1.0 1\nContent-Encoding: text\nContent-Length: {contentLength}\n\n" + body;

            // Each request gets a fresh GUID as its key query value.
            string url = $"{endpoint}/DETLogServlet?key={Guid.NewGuid()}";
            // The client owns its handler (disposeHandler: true), so both are released after this
            // single request.
            using var httpClient = CreateHttpClient();
            using var request = new HttpRequestMessage(HttpMethod.Post, url);
            // Custom headers are added without format parsing; X-DSN carries the device UUID or
            // "Unknown".
            request.Headers.TryAddWithoutValidation("X-DeviceType",  WindowsDeviceType);
            request.Headers.TryAddWithoutValidation("X-Content-Type", "CrashReport");
            request.Headers.TryAddWithoutValidation("X-DSN",          deviceUuid);
            request.Content = new StringContent(requestData, Encoding.UTF8, "text/plain");

            // Synchronous, so the calling thread blocks until a response arrives or the timeout
            // fires.
            using var response = httpClient.Send(request);
            if (response.IsSuccessStatusCode)
            {
                _logger?.Info("[CrashReportUploader] Crash data uploaded successfully");
            }
            else
            {
                _logger?.Error($"[CrashReportUploader] DET upload failed with status {(int)response.StatusCode}");
            }
        }
        catch (Exception uploadEx)
        {
            _logger?.Error("[CrashReportUploader] Failed to upload crash data: " + uploadEx.Message);
        }
    }

    /// <summary>
    /// Returns DefaultRegion when there is no registration, the key is empty or unknown, or the
    /// store throws.
    /// </summary>
    private Region ResolveCurrentRegion()
    {
        try
        {
            var reg = _registrationStore.GetCurrentRegistration();
            if (reg != null && !string.IsNullOrEmpty(reg.RegionKey)
                && Regions.All.TryGetValue(reg.RegionKey, out var region))
            {
                return region;
            }
        }
        catch
        {
            // Registration store unavailable — fall through to default.
        }

        return Regions.DefaultRegion;
    }

    private string ResolveDeviceUuid()
    {
        try
        {
            return _deviceIdentity.GetDeviceUUID();
        }
        catch
        {
            // Keeps the upload going with a placeholder identifier when the device identity call
            // fails.
            return "Unknown";
        }
    }

    private HttpClient CreateHttpClient()
    {
        try
        {
            SettingsModel settings = _settingsService.Settings;
            var handler = new SocketsHttpHandler();

            // None disables proxying, Custom uses the configured host and port with default
            // credentials, and any other mode uses the system proxy.
            switch (settings.ProxyMode)
            {
                case ProxyMode.None:
                    handler.UseProxy = false;
                    break;
                case ProxyMode.Custom:
                    handler.UseProxy = true;
                    // Host H and port 8080 give the proxy address "H:8080".
                    handler.Proxy = new WebProxy($"{settings.CustomProxyAddress}:{settings.CustomProxyPort}")
                    {
                        UseDefaultCredentials = true,
                    };
                    break;
                default:
                    handler.UseProxy = true;
                    handler.Proxy = WebRequest.GetSystemWebProxy();
                    break;
            }

            return new HttpClient(handler, disposeHandler: true)
            {
                Timeout = CrashUploadTimeout,
            };
        }
        catch
        {
            // Fallback when reading settings or building the proxy throws, such as for an address
            // WebProxy cannot parse; the same timeout still applies.
            return new HttpClient { Timeout = CrashUploadTimeout };
        }
    }

    private string BuildBody(string osBuildNumber, string errorDomain, string marketplaceId, string bellatiaRegion, long crashTimeUtc, string exceptionPayload)
    {
        // Key:value lines under [Metadata], then a blank line, then [Events] followed by the
        // exception's ToString text including its stack trace; bellatiaRegion receives the
        // region's EndpointRegion.
        return
            $"[Metadata]\n" +
            $"osBuildNumber:{osBuildNumber}\n" +
            $"process:com.amazon.workspaces.personal\n" +
            $"version:{_productVersion}\n" +
            $"crashType:windows_app_crash\n" +
            $"crashDuplicateCount:1\n" +
            $"errorDomain:{errorDomain}\n" +
            $"bellatiaRegion:{bellatiaRegion}\n" +
            $"marketplaceId:{marketplaceId}\n" +
            $"crashTimeUtc:{crashTimeUtc}\n" +
            $"appVariant:WorkSpacesPersonal\n" +
            $"\n" +
            $"[Events]\n" +
            exceptionPayload;
    }
}
