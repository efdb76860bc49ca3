/*
 * Opens the workspace selector through WorkspaceOverlayManager over a registration store holding
 * the given codes, then drives row and selector commands and checks that each change reaches both
 * the store and the shown list. A messenger records every WorkspaceSwitchedMessage. The removal
 * dialog reads _confirm at each prompt, so a test can refuse and then accept. Row commands are not
 * awaited, so tests poll with Until before asserting.
 */
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Tests.App;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

namespace RemoteDesktopApp.Tests.Views;

/// <summary>
/// The shell's workspace selector overlay, opened through the overlay manager with the selector
/// factory AppBootstrap registers, on a registration store in a temp folder.
/// </summary>
public sealed class WorkspaceSelectorTests : AppDataTest
{
    private readonly WeakReferenceMessenger _messenger = new();
    private readonly List<string> _switchedTo = new();
    /// <summary>
    /// Read on every ConfirmDelete call, not captured once, so flipping it between two removals
    /// changes the answer.
    /// </summary>
    private bool _confirm;

    private sealed class ConfirmRemoval(Func<bool> answer) : IConfirmRemovalDialogService
    {
        public bool ConfirmDelete(RegistrationCodePersistenceEntity entity) => answer();
    }

    /// <summary>
    /// The first code becomes the default; sessionCode, when given, is the code the manager's last
    /// delegate hands back, empty otherwise.
    /// </summary>
    private async Task<(RegistrationStore, WorkspaceOverlayManager)> OpenAsync(string? sessionCode, params string[] codes)
    {
        var store = new RegistrationStore(Folder, Logger);
        await store.LoadAsync();
        // Each code's organization comes from its last character; for example, SLiad+AAA gets
        // org-A.
        foreach (var code in codes)
            await store.AddRegistrationAsync(code, "us-east-1", "org-" + code[^1]);
        await store.SetDefaultRegistrationAsync(codes[0]);

        // Records each switch the selector announces, in order.
        _messenger.Register<WorkspaceSwitchedMessage>(this, (_, m) => _switchedTo.Add(m.Value));
        // The second factory throws, so the test fails if the manager ever asks it for an overlay.
        var overlays = new WorkspaceOverlayManager(
            (host, current, forPolicy) => new WorkspaceSelectorViewModel(
                store, host, current, _messenger, Logger, LocalizationManager.Instance, new ConfirmRemoval(() => _confirm), null, forPolicy),
            _ => throw new NotSupportedException(),
            () => sessionCode ?? string.Empty);
        overlays.ShowWorkspaceSelector();
        return (store, overlays);
    }

    private static WorkspaceSelectorViewModel Selector(WorkspaceOverlayManager overlays) =>
        (WorkspaceSelectorViewModel)overlays.ActiveOverlay!;

    private static WorkspaceItemViewModel Row(WorkspaceOverlayManager overlays, string code) =>
        Selector(overlays).Workspaces.Single(r => r.RegistrationCode == code);

    // The row commands run the store write and the reload without being awaited.
    private static async Task Until(Func<bool> condition)
    {
        // Polls every 10 ms for up to 200 tries (about two seconds), then asserts once more so a
        // timeout fails with the condition still false.
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(10);
        Assert.True(condition());
    }

    [Fact]
    public async Task DefaultRenameRemoveAndSelectGoThroughTheStore()
    {
        var (store, overlays) = await OpenAsync(null, "SLiad+AAA", "SLiad+BBB", "SLiad+CCC");
        Assert.Equal(new[] { "SLiad+AAA", "SLiad+BBB", "SLiad+CCC" }, Selector(overlays).Workspaces.Select(r => r.RegistrationCode));

        Row(overlays, "SLiad+CCC").SetDefaultCommand.Execute(null);
        // Making CCC the default moves it to the top of the list.
        await Until(() => Selector(overlays).Workspaces[0].RegistrationCode == "SLiad+CCC");
        Assert.Equal("SLiad+CCC", store.GetCurrentRegistration()?.RegistrationCode);
        // The default row cannot be made default again.
        Assert.False(Row(overlays, "SLiad+CCC").SetDefaultCommand.CanExecute(null));

        var row = Row(overlays, "SLiad+BBB");
        row.BeginRenameCommand.Execute(null);
        // Surrounding spaces are trimmed on commit: "  Work  " is stored as "Work".
        row.EditingName = "  Work  ";
        row.CommitRenameCommand.Execute(null);
        await Until(() => Row(overlays, "SLiad+BBB").DisplayName == "Work");
        Assert.Equal("Work", (await store.GetByCodeAsync("SLiad+BBB"))?.CustomDescription);

        _confirm = false;
        Row(overlays, "SLiad+AAA").RemoveCommand.Execute(null);
        // A fixed wait, because a refused removal leaves nothing to poll for; a count still at 3
        // shows the store was not touched.
        await Task.Delay(50);
        Assert.Equal(3, store.GetRegistrationList().Count);
        _confirm = true;
        Row(overlays, "SLiad+AAA").RemoveCommand.Execute(null);
        await Until(() => Selector(overlays).Workspaces.Count == 2);
        Assert.Null(await store.GetByCodeAsync("SLiad+AAA"));

        // Selecting a row announces the switch and closes the overlay.
        Row(overlays, "SLiad+BBB").SelectCommand.Execute(null);
        Assert.Equal(new[] { "SLiad+BBB" }, _switchedTo);
        Assert.Null(overlays.ActiveOverlay);
    }

    [Fact]
    public async Task CapBandShowsTheCounterFromFortySevenAndBlocksAddingAtFifty()
    {
        // Codes R00 to R46 make 47 registrations, putting the selector in the counter-only band
        // with 3 of 50 left.
        var codes = Enumerable.Range(0, 47).Select(i => $"SLiad+R{i:D2}").ToArray();
        var (store, overlays) = await OpenAsync(null, codes);
        var selector = Selector(overlays);
        Assert.True(selector.IsCounterOnlyVisible);
        Assert.Equal("47 of 50 used", selector.CounterText);
        Assert.True(selector.AddWorkspaceCommand.CanExecute(null));

        for (var i = 47; i < 50; i++)
            await store.AddRegistrationAsync($"SLiad+R{i:D2}", "us-east-1", "org");
        // Showing the selector again builds a new view model that sees all 50 registrations.
        overlays.ShowWorkspaceSelector();
        selector = Selector(overlays);
        Assert.True(selector.IsAtCap);
        Assert.False(selector.IsCounterOnlyVisible);
        Assert.False(selector.AddWorkspaceCommand.CanExecute(null));
    }

    [Fact]
    public async Task BackAfterRemovingTheSessionWorkspaceSwitchesToTheDefault()
    {
        _confirm = true;
        // BBB is the session's workspace and AAA the default; after BBB is removed, Back switches
        // to AAA.
        var (_, overlays) = await OpenAsync("SLiad+BBB", "SLiad+AAA", "SLiad+BBB");
        Row(overlays, "SLiad+BBB").RemoveCommand.Execute(null);
        await Until(() => Selector(overlays).Workspaces.Count == 1);

        Selector(overlays).BackCommand.Execute(null);
        Assert.Equal(new[] { "SLiad+AAA" }, _switchedTo);
        Assert.Null(overlays.ActiveOverlay);
    }
}
