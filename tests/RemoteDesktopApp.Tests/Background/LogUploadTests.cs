using System.Net;
using System.Net.Sockets;
using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.LogUploader.OnDemand;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Tests.Background;

[Collection(ProgramContainerCollection.Name)]
public sealed class LogUploadTests(StandInServer standIn)
{
    /// <summary>Sends every request, whatever its host, to the stand-in (the region's diagnostics host).</summary>
    private sealed class ToStandIn(string baseUrl) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(new Uri(baseUrl), request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// AppBootstrap's log-uploader registrations. The orchestrator's build hook takes
    /// LogUploaderConfigFactory's config with the stand-in as its diagnostics endpoint and a short interval.
    /// </summary>
    private (LogUploaderOrchestrator Orchestrator, AutoLogUploadToggleHandler Handler) AutoUploader(ProgramServices s)
    {
        var logger = s.Get<ILogUploaderLogger>();
        var metrics = s.Get<ILogUploaderMetrics>();
        var policy = s.Get<IUploadEnabledChecker>();
        var orchestrator = new LogUploaderOrchestrator(s.Store, s.Device, s.Paths, logger, metrics, policy, () =>
        {
            var config = LogUploaderConfigFactory.Build(ProgramServices.RegistrationCode, ProgramServices.OrgName,
                Regions.Beta.Name, s.Device, s.Paths);
            // Copies identity, file system, classifier and proxy from the factory's config and
            // replaces only the diagnostics endpoint and the timing. A fresh mutex name per build
            // means no two builds in the run share one.
            var pointed = new LogUploaderConfig
            {
                Identity = config.Identity,
                FileSystem = config.FileSystem,
                LogTypeClassifier = config.LogTypeClassifier,
                Endpoints = new EndpointConfig
                {
                    DiagnosticsEndpoints = new[] { new EndpointEntry { Url = standIn.BaseUrl } },
                    Proxy = config.Endpoints.Proxy,
                },
                Timing = new TimingConfig { UploadIntervalMs = 100, MutexName = "BackgroundTests-" + Guid.NewGuid().ToString("N") },
            };
            return new LogUploaderBuilder().WithConfig(pointed).WithLogger(logger).WithMetrics(metrics)
                .WithUploadEnabledChecker(policy).Build();
        }, s.Metrics);
        // Each test calls GC.KeepAlive on this handler, keeping it reachable until its assertions
        // have run.
        return (orchestrator, new AutoLogUploadToggleHandler(orchestrator, s.Messenger, logger, null, s.Metrics));
    }

    private static async Task SetAutoUpload(ProgramServices s, bool enabled)
    {
        // As the logs page does: the saved change is broadcast as AutoLogUploadChangedMessage.
        s.Settings.Settings.AutoLogUpload = enabled;
        await s.Settings.SaveAsync();
    }

    [Fact]
    public async Task AutoUpload_RunsWhenRegionAdminAndUserAllow_AndFollowsTheUserSetting()
    {
        using var s = new ProgramServices(standIn);
        s.WriteLog("WorkSpacesClient.log", "client line");
        var (orchestrator, handler) = AutoUploader(s);
        using var _ = orchestrator;

        // Started requires region, admin and user to allow upload. The log written above is then
        // the upload that WaitForUpload looks for.
        Assert.Equal(OrchestratorStartResult.Started,
            orchestrator.Start(ProgramServices.RegistrationCode, ProgramServices.OrgName, adminEnabled: true));
        await WaitForUpload(s, "WorkSpacesClient.log");

        await SetAutoUpload(s, false);
        Assert.False(orchestrator.ServiceForTest!.IsRunning);
        await SetAutoUpload(s, true);
        Assert.True(orchestrator.ServiceForTest!.IsRunning);
        GC.KeepAlive(handler);
    }

    [Fact]
    public async Task AutoUpload_StaysOffWhenTheAdminDisablesIt_WhateverTheUserSetting()
    {
        using var s = new ProgramServices(standIn);
        var (orchestrator, handler) = AutoUploader(s);
        using var _ = orchestrator;

        // With adminEnabled false, Start returns Disabled, and later user toggles in either
        // direction leave the service stopped.
        Assert.Equal(OrchestratorStartResult.Disabled,
            orchestrator.Start(ProgramServices.RegistrationCode, ProgramServices.OrgName, adminEnabled: false));
        await SetAutoUpload(s, false);
        await SetAutoUpload(s, true);

        Assert.False(orchestrator.ServiceForTest!.IsRunning);
        GC.KeepAlive(handler);
    }

    /// <summary>
    /// AppBootstrap's OnDemandUploadOrchestrator registration with its BuildOnDemandUploader: the three
    /// log folders, the device and the current registration's organisation, the region's transport
    /// (built here: the transport posts to the region's own diagnostics host, which no endpoint
    /// setting redirects, so its client sends to the stand-in).
    /// </summary>
    private OnDemandUploadOrchestrator OnDemand(ProgramServices s)
    {
        var logger = s.Get<ILogUploaderLogger>();
        var transport = new OnDemandUploadTransport(new HttpClient(new ToStandIn(standIn.BaseUrl)), s.Store);
        return new OnDemandUploadOrchestrator(() => new OnDemandLogUploader(
            new OnDemandUploadConfig
            {
                LogDirectories = new[] { "logs", Path.Combine("logs", "dcv"), Path.Combine("logs", "WSP") }
                    .Select(p => new LogDirectoryConfig { Path = Path.Combine(s.AppData, p) }).ToList(),
                Identity = new IdentityConfig { DeviceId = s.Device.GetDeviceUUID(), OrganizationName = s.Store.GetCurrentRegistration()!.OrgName },
            },
            transport, logger, new OnDemandMetricsBridge(s.Metrics)), logger, s.Metrics);
    }

    private static OnDemandUploadState SendLogs(OnDemandUploadOrchestrator orchestrator)
    {
        orchestrator.StartUpload();
        // WaitUntil blocks until the status leaves InProgress, so the returned state is the
        // finished one.
        ProgramServices.WaitUntil(() => orchestrator.CurrentState.Status != OnDemandUploadStatus.InProgress);
        return orchestrator.CurrentState;
    }

    [Fact]
    public async Task SendLogs_UploadsABundleUnderItsReferenceCode_AndARefusedUploadFailsWithItsMessage()
    {
        using var s = new ProgramServices(standIn);
        s.WriteLog("WorkSpacesClient.log", "client line");
        var orchestrator = OnDemand(s);

        var sent = SendLogs(orchestrator);

        Assert.Equal(OnDemandUploadStatus.Succeeded, sent.Status);
        // The reference code is the first dash-separated group of the device UUID, then a dash and
        // a UTC stamp of 8 digits, "T", 9 digits and "Z". For example, a UUID beginning
        // "abcd1234-" gives "abcd1234-" followed by that stamp.
        Assert.Matches($"^{s.Device.GetDeviceUUID().Split('-')[0]}-\\d{{8}}T\\d{{9}}Z$", sent.Result!.ReferenceCode);
        await WaitForUpload(s, $"diagnostic-bundle-{sent.Result.ReferenceCode}-zip.log");

        await standIn.FailAsync("/get-log-upload-url", 403);
        var refused = SendLogs(orchestrator);

        Assert.Equal(OnDemandUploadStatus.Failed, refused.Status);
        Assert.Equal("Upload failed after retries.", refused.ErrorMessage);
    }

    [Fact]
    public async Task SendLogs_AnEndpointThatNeverAnswersIsATransientFailure_NotACancellation()
    {
        using var s = new ProgramServices(standIn);
        // Port 0 picks a free loopback port. The listener queues connections but never reads or
        // answers, so only the 1 second client timeout ends the request.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var client = new HttpClient(new ToStandIn($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}")) { Timeout = TimeSpan.FromSeconds(1) };
            var transport = new OnDemandUploadTransport(client, s.Store);

            var result = await transport.GetPresignedUrlAsync("bundle.zip", s.Device.GetDeviceUUID(), ProgramServices.OrgName, "zip", CancellationToken.None);

            Assert.False(result.Success);
            // The timeout must come back as a transient failure result rather than as an exception
            // or a cancellation.
            Assert.True(result.IsTransient);
        }
        finally
        {
            silent.Stop();
        }
    }

    private async Task WaitForUpload(ProgramServices s, string logName)
    {
        // The poll repeats every 100 ms and fails the test, naming the log, once 20 seconds pass
        // without a match.
        var deadline = DateTime.UtcNow.AddSeconds(20);
        while (!(await standIn.ReceivedAsync("Uploads"))
                   .Any(u => (string?)u!["LogName"] == logName && (string?)u["DeviceId"] == s.Device.GetDeviceUUID()))
        {
            Assert.True(DateTime.UtcNow < deadline, "no upload of " + logName);
            await Task.Delay(100);
        }
    }
}
