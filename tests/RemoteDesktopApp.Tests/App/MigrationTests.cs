/*
 * Checks how a start of the program handles the classic RegistrationList.json and
 * UserSettings.json files. Start builds a fresh ProgramContainer on the test's data folder and
 * writes both classic files into its AppData. It then resolves the registration store and the
 * settings service and reads their results back. One test runs Start twice on the same folder to
 * show that a second start keeps what the first one wrote. The other feeds broken JSON and expects
 * empty results, the default locale and a logged warning.
 */
using Microsoft.Extensions.DependencyInjection;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Startup;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

namespace RemoteDesktopApp.Tests.App;

/// <summary>
/// xUnit runs the tests of one collection one after another and hands each of them the collection's
/// shared StandInServer.
/// </summary>
[Collection(ProgramContainerCollection.Name)]
public sealed class MigrationTests(StandInServer standIn) : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder. Both Start calls
    /// in one test share it, and Dispose deletes it.
    /// </summary>
    private readonly string _dataHome = Directory.CreateTempSubdirectory("migration-").FullName;
    private readonly RecordingLogger _logger = new();

    /// <summary>
    /// A start of the program over the classic files: AppBootstrap's registration store runs the
    /// migration, then loads its result.
    /// </summary>
    private (List<RegistrationCodePersistenceEntity> Rows, string? Current, string Locale) Start(string classicList, string classicSettings)
    {
        // Registering _logger as the program's ILogger lets BadClassicJson_IsLoggedAndSkipped read
        // its warnings. The container is disposed when Start returns, which is why the rows are
        // copied with ToList first.
        using var program = new ProgramContainer(standIn, _dataHome, s => s.AddSingleton<Amazon.CalmeNix.ILogger>(_logger));
        Directory.CreateDirectory(program.AppData);
        // Both classic files are written before anything is resolved from the container below.
        File.WriteAllText(Path.Combine(program.AppData, "RegistrationList.json"), classicList);
        File.WriteAllText(Path.Combine(program.AppData, "UserSettings.json"), classicSettings);
        var store = program.Get<IRegistrationStore>();
        return (store.GetRegistrationList().ToList(), store.GetCurrentRegistration()?.RegistrationCode,
            program.Get<ISettingsService>().Settings.Locale);
    }

    [Fact]
    public void ClassicListAndSettingsBecomeTheNewOnes_Once()
    {
        var (rows, current, locale) = Start("""
            [ { "RegistrationCode": "SLiad+AAA111", "RegionKey": "us-east-1", "OrgName": "org-a", "CustomDescription": "Work" },
              { "RegistrationCode": "SLiad+BBB222", "RegionKey": "eu-west-1", "OrgName": "org-b" } ]
            """, """
            { "CurrentRegistration": { "RegistrationCode": "SLiad+BBB222", "RegionKey": "eu-west-1" }, "Locale": "fr-fr" }
            """);

        Assert.Equal(new[] { "SLiad+AAA111", "SLiad+BBB222" }, rows.Select(r => r.RegistrationCode));
        Assert.Equal("Work", rows[0].CustomDescription);
        Assert.Equal("SLiad+BBB222", current);
        // None of the classic rows has a Color, so this passes only if each migrated row is given
        // one.
        Assert.All(rows, r => Assert.False(string.IsNullOrEmpty(r.Color)));
        // The classic "fr-fr" comes back as "fr-FR".
        Assert.Equal("fr-FR", locale);

        // A second start leaves what the first one wrote, whatever the classic files now hold.
        (rows, _, locale) = Start("""[ { "RegistrationCode": "SLiad+CCC333", "RegionKey": "us-west-2" } ]""", """{ "Locale": "de-DE" }""");
        Assert.Equal(2, rows.Count);
        Assert.Equal("fr-FR", locale);
    }

    [Fact]
    public void BadClassicJson_IsLoggedAndSkipped()
    {
        // Both classic files hold truncated JSON.
        var (rows, _, locale) = Start("[ { not json", "{ \"Locale\": ");

        Assert.Empty(rows);
        // "en-US" is what the settings give when nothing was migrated.
        Assert.Equal("en-US", locale);
        // RecordingLogger keeps only the template, not the formatted message, and records both
        // Warning and Error, so this matches either.
        Assert.Contains(_logger.Warnings, w => w.Contains("failed to deserialize"));
    }

    public void Dispose() => Directory.Delete(_dataHome, recursive: true);
}
