// Stand-in for the broker and the other HTTP services the client calls (see the README): one small
// program on the framework's own server, bound with --urls, plus the TCP/UDP health responder.
//
//   dotnet run --project stubs/ServiceStandIn -- --urls http://127.0.0.1:PORT [--tcp-port N] [--udp-port N] [--data FILE]
//
// Test hooks (no part of the services stood in for):
//   GET  /standin/received  what it was sent: Metrics, Uploads, CrashReports, Feedback, Heartbeats,
//                           Actions (broker resource actions), PortalRequests
//   POST /standin/reset     forget all of it and reload the data file
//   POST /standin/fail      {"Path": "/get-log-upload-url", "Status": 403, "Count": 1}: the next Count
//                           requests whose path starts with Path answer Status
//   POST /standin/device-certificate  {"Pfx": base64}: a device certificate (no password) issued by the
//                           root that DEVICE sign-in trusts
using System.Text.Json;
using System.Text.Json.Nodes;
using ServiceStandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var dataPath = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "standin-data.json");
var tcpPort = int.TryParse(builder.Configuration["tcp-port"], out var tcp) ? tcp : 0;
var udpPort = int.TryParse(builder.Configuration["udp-port"], out var udp) ? udp : 0;

var health = new HealthListeners(tcpPort, udpPort);
var state = new StandInState(dataPath, health.TcpPort, health.UdpPort);
builder.Services.AddSingleton(state);

var app = builder.Build();
app.Lifetime.ApplicationStopping.Register(health.Dispose);

app.Use(async (context, next) =>
{
    int? status = null;
    lock (state.Gate)
    {
        var path = context.Request.Path.Value ?? "";
        var key = state.Faults.Keys.FirstOrDefault(k => state.Faults[k].Count > 0 && path.StartsWith(k, StringComparison.OrdinalIgnoreCase));
        if (key != null && state.Faults[key] is { Count: > 0 } fault)
        {
            state.Faults[key] = (fault.Status, fault.Count - 1);
            status = fault.Status;
        }
    }
    if (status is int code)
    {
        context.Response.StatusCode = code;
        await context.Response.WriteAsJsonAsync(new { message = $"Stand-in refused {context.Request.Path} with {code}" });
        return;
    }
    await next();
});

app.MapGet("/ping", () => "healthy");

app.MapGet("/standin/received", () =>
{
    lock (state.Gate)
    {
        var received = new JsonObject
        {
            ["Metrics"] = new JsonArray(state.Metrics.Select(m => m?.DeepClone()).ToArray()),
            ["Uploads"] = new JsonArray(state.Uploads.Select(u => (JsonNode)u.DeepClone()).ToArray()),
            ["CrashReports"] = new JsonArray(state.CrashReports.Select(c => (JsonNode)c.DeepClone()).ToArray()),
            ["Feedback"] = new JsonArray(state.Feedback.Select(f => f?.DeepClone()).ToArray()),
            ["Heartbeats"] = new JsonArray(state.Heartbeats.Select(h => (JsonNode)h.DeepClone()).ToArray()),
            ["Actions"] = new JsonArray(state.Actions.Select(a => (JsonNode)a.DeepClone()).ToArray()),
            ["PortalRequests"] = new JsonArray(state.PortalRequests.Select(p => (JsonNode)p.DeepClone()).ToArray()),
        };
        return Results.Content(received.ToJsonString(), "application/json");
    }
});

app.MapPost("/standin/reset", () =>
{
    state.Reset();
    return Results.Ok();
});

app.MapPost("/standin/fail", async (HttpRequest request) =>
{
    var body = await Wire.ReadJson(request);
    var path = Wire.Str(body, "Path");
    if (string.IsNullOrEmpty(path))
    {
        return Results.BadRequest();
    }
    lock (state.Gate)
    {
        state.Faults[path] = ((int?)Wire.Int(body, "Status") ?? 500, (int?)Wire.Int(body, "Count") ?? 1);
    }
    return Results.Ok();
});

TelemetryEndpoints.Map(app, state);
Broker.Map(app, state);
SignInEndpoints.Map(app, state);
FeedbackEndpoints.Map(app, state);
Portal.Map(app, state);

app.Run();

/// <summary>Reading the client's JSON bodies and writing replies with the exact property names given.</summary>
internal static class Wire
{
    public static readonly JsonSerializerOptions Exact = new() { PropertyNamingPolicy = null };
    private static readonly JsonNodeOptions CaseInsensitive = new() { PropertyNameCaseInsensitive = true };

    public static async Task<JsonObject?> ReadJson(HttpRequest request)
    {
        using var reader = new StreamReader(request.Body);
        var text = await reader.ReadToEndAsync();
        return ParseObject(text);
    }

    public static JsonObject? ParseObject(string text)
    {
        try
        {
            return JsonNode.Parse(text, CaseInsensitive) as JsonObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Follows a path of property names (case-insensitive) or array indexes and returns the string found.</summary>
    public static string? Str(JsonNode? node, params string[] path)
    {
        var value = Walk(node, path);
        return value is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : null;
    }

    public static long? Int(JsonNode? node, params string[] path)
    {
        var value = Walk(node, path) as JsonValue;
        if (value == null) return null;
        if (value.TryGetValue<long>(out var l)) return l;
        return value.TryGetValue<string>(out var s) && long.TryParse(s, out l) ? l : null;
    }

    public static JsonNode? Walk(JsonNode? node, params string[] path)
    {
        foreach (var name in path)
        {
            node = node switch
            {
                JsonObject obj => obj.TryGetPropertyValue(name, out var child) ? child : null,
                JsonArray array => int.TryParse(name, out var i) && i >= 0 && i < array.Count ? array[i] : null,
                _ => null,
            };
        }
        return node;
    }

    public static IResult Json(object value) => Results.Json(value, Exact);

    /// <summary>This stand-in's own base address as the client reached it.</summary>
    public static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";
}
