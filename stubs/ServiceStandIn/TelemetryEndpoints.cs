// Stand-in for the client's telemetry services: the metrics endpoint (POST /put-metrics, gzip JSON),
// the diagnostics log-upload service (POST /get-log-upload-url answers a presigned URL on this
// stand-in; the PUT to it stores the file), the crash-report endpoint (POST /DETLogServlet?key=...,
// an MFBS/1.0 text envelope) and the internet indicator (GET / answers "healthy").
// What arrives is kept in StandInState and read back through GET /standin/received.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

internal static class TelemetryEndpoints
{
    public static void Map(WebApplication app, StandInState state)
    {
        app.MapGet("/", () => "healthy");

        app.MapPost("/put-metrics", async (HttpRequest request) =>
        {
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            var bytes = buffer.ToArray();
            var gzipped = request.Headers.ContentEncoding.Any(e => e != null && e.Contains("gzip", StringComparison.OrdinalIgnoreCase))
                || (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b);
            string text;
            try
            {
                text = gzipped ? Gunzip(bytes) : Encoding.UTF8.GetString(bytes);
            }
            catch (InvalidDataException)
            {
                return Results.BadRequest(new { message = "Body is not valid gzip" });
            }
            JsonNode? report;
            try
            {
                report = JsonNode.Parse(text);
            }
            catch (System.Text.Json.JsonException)
            {
                return Results.BadRequest(new { message = "Body is not JSON" });
            }
            lock (state.Gate)
            {
                state.Metrics.Add(report);
            }
            return Results.Ok();
        });

        app.MapPost("/get-log-upload-url", async (HttpRequest request) =>
        {
            var body = await Wire.ReadJson(request);
            var logName = Wire.Str(body, "LogName");
            if (body == null || string.IsNullOrWhiteSpace(logName))
            {
                return Results.BadRequest(new { message = "LogName is required" });
            }
            var id = Guid.NewGuid().ToString("N");
            lock (state.Gate)
            {
                state.PendingUploads[id] = body;
            }
            // The PUT handler below never reads X-Amz-Expires, so this URL stays good until it is
            // used once or the state is reset. An S3 presigned URL, by contrast, is refused once
            // that many seconds have passed.
            var url = $"{Wire.BaseUrl(request)}/log-uploads/{id}?X-Amz-Expires=900&X-Amz-Signature={Sign(state, id)}";
            return Wire.Json(new { preSignedUrl = url });
        });

        app.MapPut("/log-uploads/{id}", async (string id, HttpRequest request) =>
        {
            if (!CryptographicOperations.FixedTimeEquals(
                    Encoding.ASCII.GetBytes(Sign(state, id)),
                    Encoding.ASCII.GetBytes(request.Query["X-Amz-Signature"].ToString())))
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            using var buffer = new MemoryStream();
            await request.Body.CopyToAsync(buffer);
            lock (state.Gate)
            {
                // Each presigned URL takes one file.
                if (!state.PendingUploads.Remove(id, out var asked))
                {
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                }
                state.Uploads.Add(new JsonObject
                {
                    ["Id"] = id,
                    ["LogName"] = Wire.Str(asked, "LogName"),
                    ["DeviceId"] = Wire.Str(asked, "DeviceId"),
                    ["OrgName"] = Wire.Str(asked, "OrgName"),
                    ["LogType"] = Wire.Str(asked, "LogType"),
                    ["ContentType"] = request.ContentType,
                    ["Size"] = buffer.Length,
                    ["ContentBase64"] = Convert.ToBase64String(buffer.ToArray()),
                });
            }
            return Results.Ok();
        });

        app.MapPost("/DETLogServlet", async (HttpRequest request) =>
        {
            var key = request.Query["key"].ToString();
            using var reader = new StreamReader(request.Body, Encoding.UTF8);
            var envelope = await reader.ReadToEndAsync();
            // "MFBS/1.0 1\nContent-Encoding: text\nContent-Length: N\n\n" then N bytes of report.
            var split = envelope.IndexOf("\n\n", StringComparison.Ordinal);
            if (string.IsNullOrEmpty(key) || !envelope.StartsWith("MFBS/1.0", StringComparison.Ordinal) || split < 0)
            {
                return Results.BadRequest();
            }
            var header = envelope[..split];
            var report = envelope[(split + 2)..];
            var lengthLine = header.Split('\n').FirstOrDefault(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
            if (lengthLine == null || !int.TryParse(lengthLine["Content-Length:".Length..].Trim(), out var length)
                || length != Encoding.UTF8.GetByteCount(report))
            {
                return Results.BadRequest();
            }
            lock (state.Gate)
            {
                state.CrashReports.Add(new JsonObject
                {
                    ["Key"] = key,
                    ["DeviceType"] = request.Headers["X-DeviceType"].ToString(),
                    ["ContentType"] = request.Headers["X-Content-Type"].ToString(),
                    ["Dsn"] = request.Headers["X-DSN"].ToString(),
                    ["Report"] = report,
                });
            }
            return Results.Ok();
        });
    }

    private static string Gunzip(byte[] bytes)
    {
        using var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static string Sign(StandInState state, string id) =>
        Convert.ToHexString(HMACSHA256.HashData(state.SigningKey, Encoding.UTF8.GetBytes(id))).ToLowerInvariant();
}
