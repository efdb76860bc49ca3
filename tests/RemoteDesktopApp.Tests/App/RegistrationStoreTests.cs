/*
 * Tests the registration store by making edits with one store, then loading a fresh store over the
 * same folder to check what reached disk. The first test covers rename, default choice, color and
 * removal, including which row becomes current once the default is gone. The second covers
 * rejecting a code already present in another letter case, and the row cap. Folder and Logger come
 * from AppDataTest, so every store built in a test reads and writes the same place.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;

namespace RemoteDesktopApp.Tests.App;

public sealed class RegistrationStoreTests : AppDataTest
{
    /// <summary>
    /// Builds a store on the shared folder and awaits LoadAsync before returning it, so each store
    /// used here starts from whatever earlier stores persisted.
    /// </summary>
    private async Task<RegistrationStore> LoadAsync()
    {
        var store = new RegistrationStore(Folder, Logger);
        await store.LoadAsync();
        return store;
    }

    [Fact]
    public async Task Edits_PersistInTheJsonFile()
    {
        var store = await LoadAsync();
        await store.AddRegistrationAsync("SLiad+AAA111", "us-east-1", "org-a");
        await store.AddRegistrationAsync("SLiad+BBB222", "eu-west-1", "org-b");
        await store.AddRegistrationAsync("SLiad+CCC333", "us-west-2", "org-c");
        await store.RenameRegistrationAsync("SLiad+AAA111", "Home");
        await store.SetDefaultRegistrationAsync("SLiad+BBB222");
        await store.SetColorAsync("SLiad+AAA111", "#112233");
        await store.RemoveRegistrationAsync("SLiad+CCC333");

        var reloaded = await LoadAsync();
        var rows = reloaded.GetRegistrationList();
        // Rows come back newest first, as codes[0] in the next test also expects: CCC333, BBB222,
        // AAA111, and with CCC333 removed, BBB222 then AAA111.
        Assert.Equal(new[] { "SLiad+BBB222", "SLiad+AAA111" }, rows.Select(r => r.RegistrationCode));
        Assert.Equal("SLiad+BBB222", reloaded.GetCurrentRegistration()?.RegistrationCode);
        // rows[1] is AAA111, so the rename and the color must have landed on that row and survived
        // the reload.
        Assert.Equal("Home", rows[1].CustomDescription);
        Assert.Equal("#112233", rows[1].Color);

        // Removing the default falls back to the front row.
        await reloaded.RemoveRegistrationAsync("SLiad+BBB222");
        Assert.Equal("SLiad+AAA111", (await LoadAsync()).GetCurrentRegistration()?.RegistrationCode);
    }

    [Fact]
    public async Task Add_IgnoresDuplicates_AndAtCapEvictsTheOldestNonDefault()
    {
        var store = await LoadAsync();
        await store.AddRegistrationAsync("SLiad+DEFAULT", "us-east-1", "org");
        // Same code in another letter case, with a different region and org: one row remaining
        // with region us-east-1 shows the later add was dropped, not merged.
        await store.AddRegistrationAsync("sliad+default", "eu-west-1", "other");
        Assert.Single(store.GetRegistrationList());
        Assert.Equal("us-east-1", store.GetRegistrationList()[0].RegionKey);

        // DEFAULT plus ROW001 to ROW049 makes 50 rows, the cap this test expects, so adding NEW
        // forces an eviction: ROW001 is the oldest row that is not the default and must go, while
        // DEFAULT stays.
        for (var i = 1; i < 50; i++)
        {
            await store.AddRegistrationAsync($"SLiad+ROW{i:D3}", "us-east-1", "org");
        }
        await store.AddRegistrationAsync("SLiad+NEW", "us-east-1", "org");

        var codes = (await LoadAsync()).GetRegistrationList().Select(r => r.RegistrationCode).ToList();
        Assert.Equal(50, codes.Count);
        Assert.Equal("SLiad+NEW", codes[0]);
        Assert.Contains("SLiad+DEFAULT", codes);
        Assert.DoesNotContain("SLiad+ROW001", codes);
    }
}
