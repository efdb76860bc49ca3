// Stand-in for the streaming portal the client's PhotonPortalGateway calls, with the stacks and
// fleets of the data file ("PortalStacks"):
//   GET /ctrl/userpools/get-userpool-client?ref=REF       the stack's user pool client
//   GET /ctrl/userpools/get-assignments-for-user           header idToken = a broker auth token of a user
//       of the stack's organization: answers [{"Name": stack}] and sets the cookies portal-session and
//       csrf-token; with ?stackName=S and the portal-session cookie it chooses the stack
//   /api/... (catalog, stack, fleet/{fleet}/session, ib/session, session, session/{id},
//       DELETE session, certificate, session/storageConnectors, enduser/regionalSettings) need the
//       portal-session cookie and the header x-csrf-token carrying the csrf-token cookie's value;
//       otherwise 401 / 403.
// A launched session is PENDING for StartSeconds, then ACTIVE with connection details naming 127.0.0.1
// and the stand-in's TCP port. Enum fields are written as numbers, as the client's JSON options read them.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

internal static class Portal
{
    public const string SessionCookie = "portal-session";
    public const string CsrfCookie = "csrf-token";
    public const string CsrfHeader = "x-csrf-token";

    public static void Map(WebApplication app, StandInState state)
    {
        app.MapGet("/ctrl/userpools/get-userpool-client", (string? @ref) =>
        {
            lock (state.Gate)
            {
                var stack = state.Data.PortalStacks.FirstOrDefault(s => s.Ref == @ref);
                return stack == null
                    ? Results.NotFound(new { message = $"Unknown ref '{@ref}'" })
                    : Wire.Json(new
                    {
                        stack.UserPoolId,
                        stack.ClientId,
                        stack.Region,
                        BellatiaAccountId = stack.AccountId,
                        IsUserpoolV2 = "true",
                    });
            }
        });

        app.MapGet("/ctrl/userpools/get-assignments-for-user", (HttpContext context, string? stackName) =>
        {
            lock (state.Gate)
            {
                if (!string.IsNullOrEmpty(stackName))
                {
                    var portal = SessionOf(state, context.Request);
                    var chosen = portal == null ? null : StacksOf(state, portal.User).FirstOrDefault(s => s.StackName == stackName);
                    if (chosen == null)
                    {
                        return Results.StatusCode(portal == null ? StatusCodes.Status401Unauthorized : StatusCodes.Status403Forbidden);
                    }
                    portal!.Stack = chosen;
                    return Results.Ok();
                }
                var signedIn = state.FindSignedIn(context.Request.Headers["idToken"].ToString());
                if (signedIn?.User == null)
                {
                    return Results.StatusCode(StatusCodes.Status401Unauthorized);
                }
                var session = new PortalSession
                {
                    Cookie = StandInState.NewToken(),
                    CsrfToken = StandInState.NewToken(),
                    User = signedIn.User,
                };
                state.PortalSessions[session.Cookie] = session;
                context.Response.Cookies.Append(SessionCookie, session.Cookie, new CookieOptions { Path = "/", HttpOnly = true });
                context.Response.Cookies.Append(CsrfCookie, session.CsrfToken, new CookieOptions { Path = "/" });
                return Wire.Json(StacksOf(state, signedIn.User).Select(s => new { Name = s.StackName }).ToList());
            }
        });

        var api = app.MapGroup("/api");
        api.MapGet("/catalog", (HttpRequest r) => Signed(state, r, (portal, stack) =>
            Wire.Json(stack.Fleets.Select(f => new
            {
                Applications = f.Applications.Select(a => new
                {
                    AppArn = $"{stack.StackArn}/application/{a.Name}",
                    AppId = a.Name,
                    AppSourceArn = $"{stack.StackArn}/application/{a.Name}",
                    a.DisplayName,
                    a.Name,
                    Namespace = stack.StackName,
                    OwnerAccountId = stack.AccountId,
                    Platforms = new[] { "WINDOWS" },
                    InstanceFamilies = new[] { "GENERAL_PURPOSE" },
                    LaunchDetails = new { a.ExecutablePath },
                    IconLocation = new { Location = $"{Wire.BaseUrl(r)}/portal/icons/{a.Name}.png", LocationType = "URL" },
                    IconURL = $"{Wire.BaseUrl(r)}/portal/icons/{a.Name}.png",
                    Enabled = true,
                }).ToList(),
                f.FleetName,
                f.FleetType,
                f.DesktopViewEnabled,
            }).ToList())));

        api.MapGet("/stack", (HttpRequest r) => Signed(state, r, (portal, stack) =>
            Wire.Json(new { Arn = stack.StackArn, RedirectUrl = $"{Wire.BaseUrl(r)}/portal/{stack.StackName}" })));

        api.MapGet("/fleet/{fleet}/session", (HttpRequest r, string fleet) => Signed(state, r, (portal, stack) =>
        {
            var record = stack.Fleets.FirstOrDefault(f => f.FleetName == fleet);
            return record == null
                ? Results.NotFound(new { message = $"No fleet {fleet}" })
                : Launch(state, portal, stack, fleet, true, record.FleetType);
        }));

        api.MapGet("/ib/session", (HttpRequest r) => Signed(state, r, (portal, stack) =>
            Launch(state, portal, stack, stack.ImageBuilder, false, "IMAGE_BUILDER")));

        api.MapGet("/session", (HttpRequest r) => Signed(state, r, (portal, stack) =>
            Wire.Json(new { Sessions = Live(portal).Select(s => Model(state, portal, stack, s, false)).ToList() })));

        api.MapGet("/session/{id}", (HttpRequest r, string id) => Signed(state, r, (portal, stack) =>
        {
            var session = Live(portal).FirstOrDefault(s => s.SessionId == id);
            return session == null ? Results.NotFound() : Wire.Json(Model(state, portal, stack, session, false));
        }));

        api.MapDelete("/session", (HttpRequest r) => Signed(state, r, (portal, stack) =>
        {
            portal.Sessions.Clear();
            return Wire.Json(new { RedirectUrl = $"{Wire.BaseUrl(r)}/portal/{stack.StackName}" });
        }));

        api.MapPost("/certificate", async (HttpRequest r) =>
        {
            var payload = await Wire.ReadJson(r);
            return Signed(state, r, (portal, stack) =>
            {
                if (Wire.Str(payload, "ResourceArn") != stack.DirectoryArn)
                {
                    return Results.BadRequest(new { message = "ResourceArn is not this stack's directory" });
                }
                var (certificate, key, expiry) = LogonCertificate(portal.User);
                return Wire.Json(new
                {
                    CertificateInfo = new
                    {
                        Certificate = new { Blob = certificate },
                        PrivateKey = new { Blob = key },
                        CertificateArn = $"{stack.DirectoryArn}/certificate/{portal.User.UserName}",
                        CertificateExpiryEpochMilli = expiry,
                    },
                    RetryTimeInSeconds = 0,
                    Status = 0,
                });
            });
        });

        api.MapGet("/session/storageConnectors", (HttpRequest r) => Signed(state, r, (portal, stack) =>
            Wire.Json(new
            {
                StorageConnectors = stack.StorageConnectors.Select(c => new
                {
                    StorageConnectorType = Enum.TryParse<ConnectorType>(c.Type, out var type) ? (int)type : -1,
                    Domains = c.Domains.Select(d => new
                    {
                        Name = d,
                        OAuthInitiateUrl = $"{Wire.BaseUrl(r)}/portal/oauth/{c.Type}/{d}/initiate",
                        OAuthCompleteUrl = $"{Wire.BaseUrl(r)}/portal/oauth/{c.Type}/{d}/complete",
                    }).ToList(),
                    AssociationStatus = 1,
                }).ToList(),
            })));

        api.MapPost("/enduser/regionalSettings", async (HttpRequest r) =>
        {
            var payload = await Wire.ReadJson(r);
            return Signed(state, r, (portal, stack) =>
            {
                if (Wire.Walk(payload, "RegionalSettings") is not JsonArray settings)
                {
                    return Results.BadRequest(new { message = "RegionalSettings is required" });
                }
                portal.RegionalSettings = (JsonArray)settings.DeepClone();
                return Wire.Json(new { });
            });
        });
    }

    private enum ConnectorType { HOMEFOLDERS, GOOGLE_DRIVE, ONE_DRIVE }

    private static PortalSession? SessionOf(StandInState state, HttpRequest request) =>
        request.Cookies.TryGetValue(SessionCookie, out var cookie) && cookie != null
            && state.PortalSessions.TryGetValue(cookie, out var session) ? session : null;

    private static IEnumerable<PortalStackRecord> StacksOf(StandInState state, UserRecord user) =>
        state.Data.PortalStacks.Where(s => string.Equals(s.OrgName, user.OrgName, StringComparison.OrdinalIgnoreCase));

    /// <summary>Runs the call for a portal session whose cookie and CSRF header check out.</summary>
    private static IResult Signed(StandInState state, HttpRequest request, Func<PortalSession, PortalStackRecord, IResult> call)
    {
        lock (state.Gate)
        {
            var portal = SessionOf(state, request);
            if (portal == null)
            {
                return Results.StatusCode(StatusCodes.Status401Unauthorized);
            }
            if (request.Headers[CsrfHeader].ToString() != portal.CsrfToken)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            var stack = portal.Stack ?? StacksOf(state, portal.User).FirstOrDefault();
            if (stack == null)
            {
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            }
            state.PortalRequests.Add(new JsonObject
            {
                ["Method"] = request.Method,
                ["Path"] = request.Path.Value,
                ["Stack"] = stack.StackName,
                ["UserName"] = portal.User.UserName,
            });
            return call(portal, stack);
        }
    }

    private static IEnumerable<PortalUserSession> Live(PortalSession portal)
    {
        portal.Sessions.RemoveAll(s => s.EndsAt <= DateTimeOffset.UtcNow);
        return portal.Sessions;
    }

    private static IResult Launch(StandInState state, PortalSession portal, PortalStackRecord stack, string target, bool isFleet, string fleetType)
    {
        var session = Live(portal).FirstOrDefault(s => s.Target == target && s.IsFleet == isFleet);
        var created = session == null;
        if (session == null)
        {
            var now = DateTimeOffset.UtcNow;
            session = new PortalUserSession
            {
                SessionId = Guid.NewGuid().ToString(),
                Target = target,
                IsFleet = isFleet,
                FleetType = fleetType,
                ReadyAt = now.AddSeconds(state.Data.StartSeconds),
                EndsAt = now.AddSeconds(state.Data.TokenLifetimeSeconds),
                DcvToken = StandInState.NewToken(),
            };
            portal.Sessions.Add(session);
        }
        return Wire.Json(Model(state, portal, stack, session, created));
    }

    private static object Model(StandInState state, PortalSession portal, PortalStackRecord stack, PortalUserSession s, bool created)
    {
        var now = DateTimeOffset.UtcNow;
        var ready = s.ReadyAt <= now;
        var waitMs = ready ? 0 : (long)(s.ReadyAt - now).TotalMilliseconds;
        return new
        {
            NewUserSession = created,
            // The session id comes while it is pending too: the client polls DescribeUserSession with it.
            ConnectionInformation = ready
                ? (object)new { WebSocketUrl = $"wss://127.0.0.1:{state.TcpPort}/dcv/{s.SessionId}", DcvConnectionAuthToken = s.DcvToken, s.SessionId }
                : new { s.SessionId },
            HomeFolderAccessInformation = new
            {
                BucketName = $"{stack.StackName}-home",
                KeyPrefix = $"user/{portal.User.UserName}/",
                Credentials = new
                {
                    ExpirationTimestamp = s.EndsAt.ToUnixTimeMilliseconds(),
                    AccessKeyId = $"ASIA{Convert.ToHexString(SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(s.SessionId)))[..16]}",
                    SecretAccessKey = StandInState.NewToken(),
                    SessionToken = StandInState.NewToken(),
                },
            },
            SessionRemainingTime = (int)(s.EndsAt - now).TotalSeconds,
            OnDemandPollingInformation = new
            {
                NextRetryIntervalInMillis = waitMs,
                ApproximateWaitTimeInSeconds = (waitMs + 999) / 1000,
                TotalWaitTimeInSeconds = (long)state.Data.StartSeconds,
            },
            InstanceStatus = ready ? "ACTIVE" : "PENDING",
            Metadata = new
            {
                PhotonAgentVersion = "1.0",
                Ec2InstanceType = "stream.standard.medium",
                Is2KResolutionSupported = false,
                DomainJoin = true,
                DcvVersion = "2024.0",
            },
            CapacityType = s.IsFleet ? "FLEET" : "IMAGE_BUILDER",
            PlatformType = "WINDOWS",
            s.FleetType,
            RegionalSettings = portal.RegionalSettings.DeepClone(),
            PreferredProtocol = "TCP",
            InstanceDirectoryDetails = new { stack.DirectoryArn, Status = 0 },
            ExtendedDcvEndpoints = ready
                ? new[] { new { Transport = "TCP", Hostname = "127.0.0.1", GatewayAuthToken = s.DcvToken, Port = $"{state.TcpPort}", GatewayType = "NLB", IpVersion = "IPv4" } }
                : null,
        };
    }

    /// <summary>A short-lived self-signed logon certificate for the user (DER and PKCS#8, base64).</summary>
    private static (string Certificate, string Key, long Expiry) LogonCertificate(UserRecord user)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest($"CN={user.UserName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var expiry = DateTimeOffset.UtcNow.AddHours(1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), expiry);
        return (Convert.ToBase64String(certificate.Export(X509ContentType.Cert)),
            Convert.ToBase64String(key.ExportPkcs8PrivateKey()),
            expiry.ToUnixTimeMilliseconds());
    }
}
