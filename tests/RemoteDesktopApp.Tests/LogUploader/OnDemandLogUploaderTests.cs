/*
 * Tests OnDemandLogUploader, which zips the configured log folders into one diagnostic bundle and
 * sends it through OnDemandUploadTransport. The transport's HttpClient goes through ToStandIn,
 * which sends every request to the fixture whatever host it names. Its registration store is a
 * DispatchProxy that hands back a fixed registration. Each test finds its bundle among the
 * fixture's Uploads by the name diagnostic-bundle-<reference code>-zip.log, checks the upload's
 * identity fields and opens the zip in memory. The tests cover the bundle's contents and the size
 * cap, whose effect is recorded in a manifest entry.
 */
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.LogUploader.OnDemand;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Tests.LogUploader;

[Collection(StandInCollection.Name)]
public sealed class OnDemandLogUploaderTests : IDisposable
{
    private readonly StandInServer _standIn;
    private readonly string _root = Directory.CreateTempSubdirectory("ondemand-").FullName;
    /// <summary>
    /// Twelve hex characters followed by "-device"; the reference code is expected to start with
    /// the part before the first '-'.
    /// </summary>
    private readonly string _deviceId = Guid.NewGuid().ToString("N")[..12] + "-device";

    public OnDemandLogUploaderTests(StandInServer standIn) => _standIn = standIn;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    /// <summary>The saved registration: only GetCurrentRegistration is read by the transport.</summary>
    public class Store : DispatchProxy
    {
        /// <summary>
        /// Ignores which method was called and its arguments, and returns a new entity on every
        /// call.
        /// </summary>
        protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
            new RegistrationCodePersistenceEntity { RegistrationCode = "SLbeta+ABC", RegionKey = Regions.Beta.Name, OrgName = "standin-org" };
    }

    /// <summary>Sends every request, whatever its host, to the stand-in.</summary>
    private sealed class ToStandIn(string baseUrl) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(new Uri(baseUrl), request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }

    // As AppBootstrap.BuildOnDemandUploader joins it: the three log folders and the region's transport.
    private OnDemandLogUploader Uploader(long maxZipSizeBytes) => new(
        new OnDemandUploadConfig
        {
            LogDirectories = new[] { "logs", Path.Combine("logs", "dcv"), Path.Combine("logs", "WSP") }
                .Select(p => new LogDirectoryConfig { Path = Path.Combine(_root, p) }).ToList(),
            Identity = new IdentityConfig { DeviceId = _deviceId, OrganizationName = "standin-org" },
            MaxZipSizeBytes = maxZipSizeBytes,
        },
        new OnDemandUploadTransport(new HttpClient(new ToStandIn(_standIn.BaseUrl)), DispatchProxy.Create<IRegistrationStore, Store>()),
        new LogUploaderServiceTests.NullLogger());

    /// <summary>
    /// Paths are relative to the logs folder, which is itself one of the configured folders, so
    /// subfolders such as dcv and WSP land in the other two.
    /// </summary>
    private void WriteLog(string relativePath, string text)
    {
        var path = Path.Combine(_root, "logs", relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    private async Task<ZipArchive> UploadedBundle(string referenceCode)
    {
        // Single requires exactly one upload with this name; the reference code in the name keeps
        // other tests' bundles from matching.
        var upload = (await _standIn.ReceivedAsync("Uploads"))
            .Single(u => (string?)u!["LogName"] == $"diagnostic-bundle-{referenceCode}-zip.log");
        // The bundle carries this test's device id, the org from the config and the client log
        // type.
        Assert.Equal((_deviceId, "standin-org", "client"), ((string?)upload!["DeviceId"], (string?)upload["OrgName"], (string?)upload["LogType"]));
        return new ZipArchive(new MemoryStream(Convert.FromBase64String((string)upload["ContentBase64"]!)));
    }

    [Fact]
    public async Task Upload_ZipsTheLogFoldersAndUploadsTheBundleUnderItsReferenceCode()
    {
        WriteLog("WorkSpacesClient.log", "client line");
        WriteLog(Path.Combine("dcv", "session.log"), "dcv line");
        WriteLog(Path.Combine("WSP", "wsp.txt"), "wsp line");
        // Not a log, and expected to be left out: only the three other files are counted.
        WriteLog("notes.ini", "not a log");

        // A 25 MiB cap is large enough that the whole bundle fits.
        var result = await Uploader(25 * 1024 * 1024).UploadAsync(null, CancellationToken.None);

        Assert.True(result.Success, result.ErrorMessage);
        // The pattern is the device prefix, a '-', 8 digits, 'T', 9 digits and 'Z'.
        Assert.Matches(new Regex($"^{_deviceId.Split('-')[0]}-\\d{{8}}T\\d{{9}}Z$"), result.ReferenceCode);
        Assert.Equal(3, result.FilesIncluded);
        using var zip = await UploadedBundle(result.ReferenceCode);
        // Entry names are relative to the logs folder and use '/'. An ordinal sort puts
        // WSP/wsp.txt before WorkSpacesClient.log, since 'S' (0x53) sorts below 'o' (0x6F), and
        // lowercase dcv/ comes last.
        Assert.Equal(new[] { "WSP/wsp.txt", "WorkSpacesClient.log", "dcv/session.log" },
            zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public async Task Upload_PastTheSizeCap_StopsAddingFilesAndSaysSoInAManifest()
    {
        WriteLog("a.log", new string('a', 4096));
        WriteLog("b.log", new string('b', 4096));

        // Even with a 1-byte cap the first file still goes in, and the second is left out.
        var result = await Uploader(maxZipSizeBytes: 1).UploadAsync(null, CancellationToken.None);

        Assert.True(result.Success, result.ErrorMessage);
        Assert.Equal(1, result.FilesIncluded);
        using var zip = await UploadedBundle(result.ReferenceCode);
        // The two entries are the one included log and _manifest.txt.
        Assert.Equal(2, zip.Entries.Count);
        using var manifest = new StreamReader(zip.GetEntry("_manifest.txt")!.Open());
        Assert.Contains("Files included: 1 of 2", manifest.ReadToEnd());
    }
}
