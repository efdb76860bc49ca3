using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;

namespace RemoteDesktopApp.Tests.App;

public sealed class MigrationTests : AppDataTest
{
    // The order AppBootstrap gives: migrate, then the registration store loads the result.
    private async Task<RegistrationStore> MigrateAndLoadAsync()
    {
        var reader = new SingularityFileReader(Logger, Folder);
        var coordinator = new MigrationCoordinator(
            new RegistrationListMigrator(reader, Logger, Folder),
            new SettingsMigrator(reader, NewSettings(), Logger, Folder),
            Logger);
        await coordinator.MigrateIfNeededAsync();
        var store = new RegistrationStore(Folder, Logger);
        await store.LoadAsync();
        return store;
    }

    [Fact]
    public async Task ClassicListAndSettingsBecomeTheNewOnes_Once()
    {
        File.WriteAllText(Path.Combine(Folder, "RegistrationList.json"), """
            [ { "RegistrationCode": "SLiad+AAA111", "RegionKey": "us-east-1", "OrgName": "org-a", "CustomDescription": "Work" },
              { "RegistrationCode": "SLiad+BBB222", "RegionKey": "eu-west-1", "OrgName": "org-b" } ]
            """);
        File.WriteAllText(Path.Combine(Folder, "UserSettings.json"), """
            { "CurrentRegistration": { "RegistrationCode": "SLiad+BBB222", "RegionKey": "eu-west-1" }, "Locale": "fr-fr" }
            """);

        var store = await MigrateAndLoadAsync();

        Assert.Equal(new[] { "SLiad+AAA111", "SLiad+BBB222" }, store.GetRegistrationList().Select(r => r.RegistrationCode));
        Assert.Equal("Work", store.GetRegistrationList()[0].CustomDescription);
        Assert.Equal("SLiad+BBB222", store.GetCurrentRegistration()?.RegistrationCode);
        Assert.All(store.GetRegistrationList(), r => Assert.False(string.IsNullOrEmpty(r.Color)));
        Assert.Equal("fr-FR", NewSettings().Settings.Locale);

        // A second start leaves what the first one wrote, whatever the classic files now hold.
        File.WriteAllText(Path.Combine(Folder, "RegistrationList.json"), """[ { "RegistrationCode": "SLiad+CCC333", "RegionKey": "us-west-2" } ]""");
        File.WriteAllText(Path.Combine(Folder, "UserSettings.json"), """{ "Locale": "de-DE" }""");
        store = await MigrateAndLoadAsync();
        Assert.Equal(2, store.GetRegistrationList().Count);
        Assert.Equal("fr-FR", NewSettings().Settings.Locale);
    }

    [Fact]
    public async Task BadClassicJson_IsLoggedAndSkipped()
    {
        File.WriteAllText(Path.Combine(Folder, "RegistrationList.json"), "[ { not json");
        File.WriteAllText(Path.Combine(Folder, "UserSettings.json"), "{ \"Locale\": ");

        var store = await MigrateAndLoadAsync();

        Assert.Empty(store.GetRegistrationList());
        Assert.Equal("en-US", NewSettings().Settings.Locale);
        Assert.Contains(Logger.Warnings, w => w.Contains("failed to deserialize"));
    }
}
