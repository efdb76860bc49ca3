// Test fixture: starts the built stubs/ServiceStandIn (the stand-in for the broker and the other
// services the client calls) as a child process on 127.0.0.1 with free HTTP, TCP and UDP ports,
// waits until /ping answers, and kills it on Dispose. One process serves every test of the
// "StandIn" collection: mark a test class [Collection(StandInCollection.Name)] and take a
// StandInServer in its constructor.
//
// Read-back and control (see stubs/ServiceStandIn/Program.cs):
//   GET  {BaseUrl}/standin/received  -> Metrics, Uploads, CrashReports, Feedback, Heartbeats, Actions, PortalRequests
//   POST {BaseUrl}/standin/reset     -> back to the seed data, nothing received
//   POST {BaseUrl}/standin/fail      {"Path","Status","Count"} -> the next Count requests under Path answer Status
//   POST {BaseUrl}/standin/device-certificate -> {"Pfx"}: a device certificate chained to the DEVICE sign-in root
// The data it serves (registration codes, users, desktops, ...) is stubs/ServiceStandIn/standin-data.json.
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace RemoteDesktopApp.Tests.StandIn;

[CollectionDefinition(Name)]
public sealed class StandInCollection : ICollectionFixture<StandInServer>
{
    public const string Name = "StandIn";
}

public sealed class StandInServer : IDisposable
{
    private readonly Process _process;

    public int HttpPort { get; }
    public int TcpPort { get; }
    public int UdpPort { get; }
    /// <summary>http://127.0.0.1:HttpPort, without a trailing slash.</summary>
    public string BaseUrl { get; }
    public HttpClient Client { get; }

    public StandInServer() : this(FreeTcpPort(), FreeUdpPort())
    {
    }

    /// <summary>A stand-in whose TCP/UDP health responder listens on the given ports.</summary>
    internal StandInServer(int tcpPort, int udpPort)
    {
        HttpPort = FreeTcpPort();
        TcpPort = tcpPort;
        UdpPort = udpPort;
        BaseUrl = $"http://127.0.0.1:{HttpPort}";
        Client = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(10) };

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var arg in new[] { FindDll(), "--urls", BaseUrl, "--tcp-port", $"{TcpPort}", "--udp-port", $"{UdpPort}" })
        {
            start.ArgumentList.Add(arg);
        }
        _process = Process.Start(start) ?? throw new InvalidOperationException("Could not start the stand-in");
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        WaitUntilUp();
    }

    /// <summary>Everything the stand-in received of one kind (Metrics, Uploads, CrashReports, ...).</summary>
    public async Task<JsonArray> ReceivedAsync(string kind)
    {
        var all = await Client.GetFromJsonAsync<JsonObject>("/standin/received");
        return all![kind]!.AsArray();
    }

    public async Task ResetAsync() => (await Client.PostAsync("/standin/reset", null)).EnsureSuccessStatusCode();

    public async Task FailAsync(string path, int status, int count = 1) =>
        (await Client.PostAsJsonAsync("/standin/fail", new { Path = path, Status = status, Count = count })).EnsureSuccessStatusCode();

    private void WaitUntilUp()
    {
        var deadline = DateTime.UtcNow.AddSeconds(60);
        while (DateTime.UtcNow < deadline)
        {
            if (_process.HasExited)
            {
                throw new InvalidOperationException($"The stand-in exited with code {_process.ExitCode}");
            }
            try
            {
                if (Client.GetStringAsync("/ping").GetAwaiter().GetResult().Contains("healthy"))
                {
                    return;
                }
            }
            catch (HttpRequestException)
            {
            }
            Thread.Sleep(100);
        }
        Dispose();
        throw new TimeoutException("The stand-in did not answer /ping");
    }

    /// <summary>stubs/ServiceStandIn/bin/&lt;Configuration&gt;/net10.0/ServiceStandIn.dll of this checkout.</summary>
    private static string FindDll()
    {
        var testDir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var configuration = testDir.Parent!.Name;
        var root = testDir;
        while (root != null && !File.Exists(Path.Combine(root.FullName, "RemoteDesktopApp.sln")))
        {
            root = root.Parent;
        }
        if (root == null)
        {
            throw new InvalidOperationException("RemoteDesktopApp.sln not found above " + AppContext.BaseDirectory);
        }
        var dll = Path.Combine(root.FullName, "stubs", "ServiceStandIn", "bin", configuration, "net10.0", "ServiceStandIn.dll");
        return File.Exists(dll) ? dll : throw new FileNotFoundException("Build stubs/ServiceStandIn first", dll);
    }

    private static int FreeTcpPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static int FreeUdpPort()
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)udp.Client.LocalEndPoint!).Port;
    }

    public void Dispose()
    {
        try
        {
            if (!_process.HasExited)
            {
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
        }
        _process.Dispose();
        Client.Dispose();
    }
}
