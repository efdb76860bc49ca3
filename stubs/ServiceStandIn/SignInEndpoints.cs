// Stand-in for the sign-in pages the broker's auth methods point at, the SSO session heartbeat and the
// client-customization service:
//   GET/POST /login  username/password page of the PASSWORD method (the ids css_theme, wdc_username and
//                    wdc_login_button mark its theme, user name and button); a right password for the session's
//                    organization redirects (302) to https://skylight.local/callback?auth_code=CODE,
//                    the callback the client's web view waits for; CODE is good for one Authenticate.
//   GET/POST /sso    the SSO method's page; signing in redirects (302) to
//                    workspaces://ORG?AuthFlow=oauth&SsoState=STATE&SsoAuthCode=CODE
//   POST /sso/heartbeat  {"sessionId","sessionToken"}: renews the heartbeat session's token;
//                    403 for an unknown session, 401 for a wrong token
//   GET /ClientCustomizations/ByOrgName/{org}?ClientPlatform=&ClientVersion=[&MaxResults=]
//                    branding, configuration and add-ins of the organization in the data file
using System.Net;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

internal static class SignInEndpoints
{
    public const string WebViewCallback = "https://skylight.local/callback";
    private const string Theme = "body { font-family: sans-serif; } label { display: block; margin: 8px 0; }";

    public static void Map(WebApplication app, StandInState state)
    {
        app.MapGet("/login", (string? session, string? username) =>
            Page("Sign in", "/login", session, null, username, null, StatusCodes.Status200OK));

        app.MapPost("/login", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var (code, error) = Issue(state, form["session"], form["username"], form["password"], "PASSWORD", null);
            return code != null
                ? Results.Redirect($"{WebViewCallback}?auth_code={Uri.EscapeDataString(code)}")
                : Page("Sign in", "/login", form["session"], null, form["username"], error, StatusCodes.Status401Unauthorized);
        });

        app.MapGet("/sso", (string? session, string? state, string? username) =>
            Page("Single sign-on", "/sso", session, state, username, null, StatusCodes.Status200OK));

        app.MapPost("/sso", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            string? org;
            lock (state.Gate)
            {
                org = state.Sessions.TryGetValue(form["session"].ToString(), out var s) ? s.Org.OrgName : null;
            }
            var (code, error) = Issue(state, form["session"], form["username"], form["password"], "SSO", form["state"]);
            return code != null
                ? Results.Redirect($"workspaces://{org}?AuthFlow=oauth&SsoState={Uri.EscapeDataString(form["state"].ToString())}&SsoAuthCode={Uri.EscapeDataString(code)}")
                : Page("Single sign-on", "/sso", form["session"], form["state"], form["username"], error, StatusCodes.Status401Unauthorized);
        });

        app.MapPost("/sso/heartbeat", async (HttpRequest request) =>
        {
            var body = await Wire.ReadJson(request);
            var sessionId = Wire.Str(body, "sessionId") ?? "";
            var token = Wire.Str(body, "sessionToken");
            lock (state.Gate)
            {
                if (!state.HeartbeatTokens.TryGetValue(sessionId, out var current))
                {
                    return Results.StatusCode(StatusCodes.Status403Forbidden);
                }
                if (current != token)
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }
                var next = StandInState.NewToken();
                state.HeartbeatTokens[sessionId] = next;
                state.Heartbeats.Add(new JsonObject { ["SessionId"] = sessionId, ["At"] = DateTimeOffset.UtcNow.ToString("O"), ["ContentType"] = request.ContentType });
                return Wire.Json(new
                {
                    SessionToken = next,
                    HeartbeatContext = new { IntervalInSeconds = state.Data.HeartbeatIntervalSeconds },
                });
            }
        });

        app.MapGet("/ClientCustomizations/ByOrgName/{orgName}", (string orgName, string? clientPlatform, string? clientVersion, int? maxResults) =>
        {
            if (string.IsNullOrWhiteSpace(clientPlatform) || string.IsNullOrWhiteSpace(clientVersion))
            {
                return Results.BadRequest(new { message = "ClientPlatform and ClientVersion are required" });
            }
            lock (state.Gate)
            {
                var org = state.FindOrg(orgName);
                if (org == null)
                {
                    return Results.NotFound(new { message = $"No customization for {orgName}" });
                }
                var customization = (JsonObject?)org.Customization?.DeepClone() ?? new JsonObject();
                if (maxResults is int max && customization["AddIns"] is JsonArray addIns)
                {
                    while (addIns.Count > max)
                    {
                        addIns.RemoveAt(addIns.Count - 1);
                    }
                }
                return Results.Content(customization.ToJsonString(), "application/json");
            }
        });
    }

    /// <summary>Checks the credentials against the session's organization and issues a one-use code.</summary>
    private static (string? Code, string? Error) Issue(StandInState state, string? sessionId, string? userName, string? password, string kind, string? ssoState)
    {
        lock (state.Gate)
        {
            if (sessionId == null || !state.Sessions.TryGetValue(sessionId, out var session)
                || !session.Org.AuthMethods.Contains(kind))
            {
                return (null, "This sign-in page has expired. Start again from the client.");
            }
            if (kind == "SSO" && (ssoState == null || ssoState != session.SsoState))
            {
                return (null, "The sign-in state does not match.");
            }
            var user = state.FindUser(session.Org, userName);
            if (user == null || user.Password != password)
            {
                return (null, "Incorrect username or password.");
            }
            var code = StandInState.NewToken();
            state.IssuedCodes[code] = new IssuedCode { SessionId = session.SessionId, User = user, Kind = kind };
            return (code, null);
        }
    }

    private static IResult Page(string title, string action, string? session, string? ssoState, string? userName, string? error, int status)
    {
        static string E(string? s) => WebUtility.HtmlEncode(s ?? "");
        var html = $"""
            <!DOCTYPE html>
            <html><head><meta charset="utf-8"><title>{E(title)}</title>
            <style id="css_theme">{Theme}</style></head>
            <body>
            <h1>{E(title)}</h1>
            {(error == null ? "" : $"<p id=\"error\">{E(error)}</p>")}
            <form method="post" action="{action}">
            <input type="hidden" name="session" value="{E(session)}">
            <input type="hidden" name="state" value="{E(ssoState)}">
            <label>Username <input type="text" id="wdc_username" name="username" value="{E(userName)}"></label>
            <label>Password <input type="password" name="password"></label>
            <button type="submit" id="wdc_login_button">Sign in</button>
            </form>
            </body></html>
            """;
        return Results.Content(html, "text/html", statusCode: status);
    }
}
