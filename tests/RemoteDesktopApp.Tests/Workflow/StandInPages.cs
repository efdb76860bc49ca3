using System.Net.Http;
using Amazon.CalmeNix;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.WsBroker;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Navigation;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Tests.Workflow;

/// <summary>
/// The stand-in's address for every service of any region, with the paths the regions' endpoints
/// carry; counts the broker lookups.
/// </summary>
internal sealed class StandInEndpoints(StandInServer standIn) : IEndpointBuilder
{
    public int BrokerLookups { get; private set; }
    public string BaseUrl { get; set; } = standIn.BaseUrl;
    private List<GenericEndpoint> At(string path) => [new GenericEndpoint(BaseUrl + path, EndpointType.LEGACY_IPV4)];
    public List<GenericEndpoint> BuildWsBrokerEndpoints(Region region)
    {
        BrokerLookups++;
        return At("/");
    }
    public List<GenericEndpoint> BuildClientCustomizationEndpoints(Region region) => At("/ClientCustomizations/ByOrgName/");
    public List<GenericEndpoint> BuildDrpHealthCheckEndpoints(Region region) => At("/");
    public List<GenericEndpoint> BuildMetricsEndpoints(Region region) => At("/");
}

/// <summary>
/// Plays the user at the screens the workflow routes to (the WPF views can't run here): signs in
/// on the stand-in's password or SSO page with the given user and completes the page's Tcs the
/// way the view does (SSO through the secure pipe, as the callback launch does); records the
/// other routes.
/// </summary>
internal sealed class StandInUser(string userName, string password) : IWorkSpacesMainRouter
{
    public List<string> Routes { get; } = [];
    public Dictionary<string, object>? PostAuthError { get; private set; }

    public void ShowWebViewAuth(Dictionary<string, object> parameters, CancellationToken ct)
    {
        Routes.Add(nameof(ShowWebViewAuth));
        var method = (WarpDriveAuthenticationMethod)parameters["AuthMethod"];
        var tcs = (TaskCompletionSource<WebViewAuthResult>)parameters["Tcs"];
        _ = Task.Run(async () =>
        {
            var code = await SubmitAsync(method.Url, "/login", "auth_code", userName, password, null);
            tcs.TrySetResult(new WebViewAuthResult(code, userName));
        });
    }

    public void ShowSsoAuth(Dictionary<string, object> parameters, CancellationToken ct)
    {
        Routes.Add(nameof(ShowSsoAuth));
        var method = (SSOAuthenticationMethod)parameters["AuthMethod"];
        var tcs = (TaskCompletionSource<SSOAuthenticationDetails>)parameters["Tcs"];
        _ = Task.Run(async () =>
        {
            // As the SSO page does: wait on the pipe named after the OAuth state, and stop the
            // server once the details are in, before the answer goes back.
            SecureNamedPipeServer<SSOAuthenticationDetails, bool>? server = null;
            server = new SecureNamedPipeServer<SSOAuthenticationDetails, bool>(method.State, details =>
            {
                server!.Stop();
                tcs.TrySetResult(details);
                return Task.FromResult(true);
            }, LogManager.GetNullLogger());
            var listening = new TaskCompletionSource();
            server.ServerStarted += () => listening.TrySetResult();
            var serving = server.StartAsync(ct);
            await listening.Task;

            // The browser signs in and its workspaces:// redirect launches the callback, which
            // hands the details to the waiting instance.
            var code = SsoCodeOverride ?? await SubmitAsync(method.Url, "/sso", "SsoAuthCode", userName, password, method.State);
            using var client = new SecureNamedPipeClient<SSOAuthenticationDetails, bool>(method.State, LogManager.GetNullLogger());
            await client.ConnectAsync();
            CallbackAnswered = await client.SendAsync(new SSOAuthenticationDetails { Token = code, State = method.State });
            await serving;
            server.Dispose();
        });
    }

    /// <summary>What the waiting instance answered the SSO callback.</summary>
    public bool CallbackAnswered { get; private set; }

    /// <summary>When set, the SSO callback carries this code instead of the page's.</summary>
    public string? SsoCodeOverride { get; set; }

    public void NavigateToRegistration(Dictionary<string, object> parameters, CancellationToken ct) => Routes.Add(nameof(NavigateToRegistration));
    public void NavigateToWorkSpaceLayout(Dictionary<string, object> parameters, CancellationToken ct) => Routes.Add(nameof(NavigateToWorkSpaceLayout));
    public void ShowConnectionProgress(CancellationTokenSource? cts = null) => Routes.Add(nameof(ShowConnectionProgress));
    public void ShowPostAuthError(Dictionary<string, object> parameters, CancellationToken ct)
    {
        Routes.Add(nameof(ShowPostAuthError));
        PostAuthError = parameters;
    }
    public void ShowDisconnected(Dictionary<string, object> parameters, CancellationToken ct) => Routes.Add(nameof(ShowDisconnected));
    public void ShowWorkspaceSwitching(Dictionary<string, object> parameters, CancellationToken ct) => Routes.Add(nameof(ShowWorkspaceSwitching));
    public void ShowWorkspaceSelectorForPolicyResolution() => Routes.Add(nameof(ShowWorkspaceSelectorForPolicyResolution));

    /// <summary>Submits the sign-in page and returns the code its redirect carries.</summary>
    internal static async Task<string> SubmitAsync(string pageUrl, string path, string codeName, string userName, string password, string? state)
    {
        var page = new Uri(pageUrl);
        var session = System.Web.HttpUtility.ParseQueryString(page.Query)["session"] ?? string.Empty;
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var form = new Dictionary<string, string> { ["session"] = session, ["username"] = userName, ["password"] = password };
        if (state != null)
        {
            form["state"] = state;
        }
        var response = await http.PostAsync(new Uri(page, path), new FormUrlEncodedContent(form));
        var location = response.Headers.Location ?? throw new InvalidOperationException($"{path} did not redirect ({response.StatusCode})");
        return System.Web.HttpUtility.ParseQueryString(location.Query)[codeName]
            ?? throw new InvalidOperationException($"No {codeName} in {location}");
    }
}
