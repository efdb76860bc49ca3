/*
 * Obtains a presigned upload URL from the current region's diagnostic endpoints, then PUTs log
 * content to that URL. Each step reports its outcome as a TransportResult instead of throwing.
 * GetPresignedUrlAsync posts one JSON body to each endpoint in turn and stops at the first success
 * or at the first non-transient HTTP status. UploadContentAsync takes the URL returned by that
 * first step. Both set IsTransient so the caller can decide whether to retry, and only
 * cancellation of the caller's token escapes as an exception.
 */
using Amazon.CalmeNix.LogUploader.OnDemand;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Platform implementation of IOnDemandUploadTransport for WorkSpaces Personal.
/// Calls the diagnostic endpoint to get presigned URLs and uploads the content to them.
/// </summary>
internal sealed class OnDemandUploadTransport : IOnDemandUploadTransport
{
    private readonly HttpClient _httpClient;
    private readonly IRegistrationStore _registrationStore;

    public OnDemandUploadTransport(HttpClient httpClient, IRegistrationStore registrationStore)
    {
        _httpClient = httpClient;
        _registrationStore = registrationStore;
    }

    public async Task<TransportResult> GetPresignedUrlAsync(
        string logName, string deviceId, string orgName, string logType, CancellationToken ct)
    {
        try
        {
            // The list is empty when there is no registration, no region key or an unknown region;
            // that case returns a non-transient failure without sending any request.
            var endpointUrls = ResolveEndpoints();
            if (endpointUrls.Count == 0)
            {
                return new TransportResult { Success = false, IsTransient = false,
                    ErrorMessage = "No diagnostic endpoint available" };
            }

            // The body is serialized once and reused for every endpoint. With default options the
            // keys keep their Pascal case, e.g. LogName.
            var requestBody = JsonSerializer.Serialize(new
            {
                LogName = logName,
                DeviceId = deviceId,
                OrgName = orgName,
                LogType = logType
            });

            foreach (var baseUrl in endpointUrls)
            {
                var url = baseUrl.TrimEnd('/') + "/get-log-upload-url";
                try
                {
                    using var content = new StringContent(requestBody, Encoding.UTF8, "application/json");
                    using var response = await _httpClient.PostAsync(url, content, ct).ConfigureAwait(false);

                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
                        // A body without a preSignedUrl property makes GetProperty throw; the bare
                        // catch below swallows that, and the loop moves to the next endpoint.
                        var doc = JsonSerializer.Deserialize<JsonElement>(json);
                        var preSignedUrl = doc.GetProperty("preSignedUrl").GetString();
                        return new TransportResult { Success = true, PresignedUrl = preSignedUrl };
                    }

                    var statusCode = (int)response.StatusCode;
                    // A non-transient status such as 404 ends the search at once; a transient one
                    // such as 503 falls through so the next endpoint is tried.
                    if (!IsTransientStatusCode(statusCode))
                    {
                        return new TransportResult { Success = false, IsTransient = false,
                            HttpStatusCode = statusCode, ErrorMessage = $"HTTP {statusCode}" };
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
                catch
                {
                    // Try next endpoint
                }
            }

            // Reached when every endpoint gave a transient status or threw, so the overall failure
            // is marked transient.
            return new TransportResult { Success = false, IsTransient = true,
                ErrorMessage = "All endpoints failed" };
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            return new TransportResult { Success = false, IsTransient = true, ErrorMessage = ex.Message };
        }
    }

    public async Task<TransportResult> UploadContentAsync(
        string presignedUrl, Stream content, CancellationToken ct)
    {
        try
        {
            var streamContent = new StreamContent(content);
            // The whole stream is sent as the PUT body. Success is any 2xx status, and IsTransient
            // is computed even then, e.g. 200 gives false.
            using var response = await _httpClient.PutAsync(presignedUrl, streamContent, ct).ConfigureAwait(false);

            var statusCode = (int)response.StatusCode;
            return new TransportResult
            {
                Success = response.IsSuccessStatusCode,
                IsTransient = IsTransientStatusCode(statusCode),
                HttpStatusCode = statusCode,
                ErrorMessage = response.IsSuccessStatusCode ? null : $"HTTP {statusCode}"
            };
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            return new TransportResult { Success = false, IsTransient = true, ErrorMessage = ex.Message };
        }
    }

    private System.Collections.Generic.List<string> ResolveEndpoints()
    {
        var registration = _registrationStore.GetCurrentRegistration();
        if (registration == null || string.IsNullOrEmpty(registration.RegionKey))
            return new System.Collections.Generic.List<string>();

        if (!Models.Regions.All.TryGetValue(registration.RegionKey, out var region))
            return new System.Collections.Generic.List<string>();

        // Keeps only the first element of each ordered tuple, in the order GetPresignedUrlAsync
        // will try them.
        return region.MetricsEndpoint.GetOrderedEndpoints()
            .Select(e => e.Item1)
            .ToList();
    }

    /// <summary>
    /// Any 5xx, 408 or 429 counts as transient; other codes such as 400 or 403 do not.
    /// </summary>
    private static bool IsTransientStatusCode(int code) => code >= 500 || code == 408 || code == 429;
}
