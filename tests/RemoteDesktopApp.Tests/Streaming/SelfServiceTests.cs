using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Tests.StandIn;
using RemoteDesktopApp.Tests.Workflow;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService;

namespace RemoteDesktopApp.Tests.Streaming;

/// <summary>
/// The self-service dialogs' view models, built as SelfServiceOrchestrator builds them, against the
/// stand-in's desktop ws-alice01 (AUTO_STOP, STANDARD, 80/50 GiB, every action allowed). Reboot and
/// rebuild go through ConfirmActionViewModel, which loads WPF (PropertyChangedEventManager): not here.
/// </summary>
[Collection(StandInCollection.Name)]
public class SelfServiceTests(StandInServer standIn)
{
    private static readonly ILogger Logger = LogManager.GetNullLogger();

    private async Task<(StandInSignIn SignIn, Func<WorkSpaceSelfServiceRequestContext> Requests)> SignInAsync()
    {
        await standIn.ResetAsync();
        var signIn = await StandInSignIn.SignInAsync(standIn);
        // The factory is a function, so each view model builds its request context from this
        // sign-in whenever it confirms.
        var requests = BrokerEndpointResolver.CreateSelfServiceRequestFactory(
            signIn.Desktop("ws-alice01"), signIn.Authenticated, StandInSignIn.RegistrationCode, new StandInEndpoints(standIn), Logger);
        return (signIn, requests);
    }

    [Theory]
    [InlineData("MODIFY_RUNNING_MODE_PROPERTIES", "NewRunningMode", "ALWAYS_ON")]
    [InlineData("INCREASE_VOLUME_SIZE", "NewRootVolume", "130")]
    [InlineData("CHANGE_COMPUTE_TYPE", "NewComputeUpgradeType", "PERFORMANCE")]
    public async Task EachAllowedActionSendsItsRequestWithTheRightInput(string action, string input, string value)
    {
        var (signIn, requests) = await SignInAsync();
        var desktop = signIn.Desktop("ws-alice01");
        var selfService = new ServiceFactory().CreateWorkspaceSelfService(Logger);

        // Running mode and disk size confirm with what their view models offer for ws-alice01,
        // expected to be ALWAYS_ON and 130. Compute type needs a selection first, which ChangeTo
        // makes.
        Func<Task<(bool Success, string Message)>> confirm = action switch
        {
            "MODIFY_RUNNING_MODE_PROPERTIES" => new SwitchRunningModeViewModel(desktop, selfService, requests, Logger).ConfirmAsync,
            "INCREASE_VOLUME_SIZE" => new IncreaseDiskSizeViewModel(desktop, selfService, requests, Logger).ConfirmAsync,
            _ => ChangeTo(new ChangeComputeTypeViewModel(desktop, selfService, requests, Logger, isPreSession: true), value),
        };
        var (success, message) = await confirm();

        Assert.True(success, message);
        // The last recorded action is the one this confirm sent. An accepted action is recorded
        // with Result PENDING.
        var sent = (await standIn.ReceivedAsync("Actions")).Last()!;
        Assert.Equal(action, (string?)sent["ActionType"]);
        Assert.Equal("ws-alice01", (string?)sent["ResourceId"]);
        Assert.Equal("PENDING", (string?)sent["Result"]);
        Assert.Equal(value, (string?)sent["ActionUserInput"]![input]);
    }

    /// <summary>
    /// Single throws unless the compute type is offered exactly once, and CanConfirm must hold once
    /// it is selected.
    /// </summary>
    private static Func<Task<(bool, string)>> ChangeTo(ChangeComputeTypeViewModel vm, string computeType)
    {
        vm.SelectedOption = vm.Options.Single(o => o.Id == computeType);
        Assert.True(vm.CanConfirm);
        return vm.ConfirmAsync;
    }

    [Fact]
    public async Task AFailedResultShowsItsMessage()
    {
        var (signIn, requests) = await SignInAsync();
        var selfService = new ServiceFactory().CreateWorkspaceSelfService(Logger);
        // The disk increase succeeds first and leaves the desktop updating, which is the state the
        // next action is refused in.
        Assert.True((await new IncreaseDiskSizeViewModel(signIn.Desktop("ws-alice01"), selfService, requests, Logger).ConfirmAsync()).Success);

        // The desktop is still updating: the broker refuses the switch.
        var vm = new SwitchRunningModeViewModel(signIn.Desktop("ws-alice01"), selfService, requests, Logger);
        var (success, message) = await vm.ConfirmAsync();

        Assert.False(success);
        // The user sees the localized generic failure text, not the broker's result code.
        Assert.Equal(LocalizationManager.Instance.GetString("SELF_SERVICE_ACTION_FAILED"), message);
        Assert.Equal("WORKSPACE_INVALID_STATE", (string?)(await standIn.ReceivedAsync("Actions")).Last()!["Result"]);
    }

    [Fact]
    public async Task TheStatusViewPollsUntilTheDesktopIsAvailableAgain()
    {
        var (signIn, requests) = await SignInAsync();
        var selfService = new ServiceFactory().CreateWorkspaceSelfService(Logger);
        Assert.True((await new SwitchRunningModeViewModel(signIn.Desktop("ws-alice01"), selfService, requests, Logger).ConfirmAsync()).Success);

        var folder = Directory.CreateTempSubdirectory("status-").FullName;
        // A temporary settings file and a private messenger keep this view model away from the
        // user's settings and the default messenger.
        var settings = new SettingsService(new JsonSettingsSerializer(), Logger, new WeakReferenceMessenger(), Path.Combine(folder, "settings.json"));
        using var status = new WorkSpaceStatusViewModel(new ServiceFactory(), new StandInEndpoints(standIn), settings, Logger);
        // Polling starts but is not awaited until the end; the loop below watches IsComplete and
        // HasError instead, for up to 40 s.
        var polling = status.StartPollingAsync("ModifyRunningMode", "Updating", StandInSignIn.RegistrationCode, signIn.Authenticated);

        var deadline = DateTime.UtcNow.AddSeconds(40);
        while (!status.IsComplete && !status.HasError && DateTime.UtcNow < deadline)
        {
            await Task.Delay(200);
        }

        Assert.True(status.IsComplete, status.ErrorMessage);
        Assert.False(status.IsPolling);
        status.Dispose();
        // The polling task is awaited after Dispose, so any exception it ended with still fails
        // the test.
        await polling;
        Directory.Delete(folder, recursive: true);
    }
}
