/*
 * Builds LogsViewModel the way the settings window does, over settings in the test's app-data
 * folder and one shared orchestrator. It checks how each availability value gates the auto-upload
 * toggle and the send button, that the toggle writes to settings, and how a failed attempt made
 * before the page opened shows on it.
 */
using RemoteDesktopApp.Tests.App;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

namespace RemoteDesktopApp.Tests.Views;

/// <summary>
/// The preferences' logs page, built as the settings window builds it, over the on-demand upload
/// orchestrator. Its uploader factory answers null, as the program's does with no registration.
/// </summary>
public sealed class LogsPageTests : AppDataTest
{
    private readonly OnDemandUploadOrchestrator _orchestrator;

    /// <summary>
    /// The same orchestrator backs every page built in a test, so state left by one upload attempt
    /// is visible to pages made afterwards.
    /// </summary>
    public LogsPageTests() => _orchestrator = new OnDemandUploadOrchestrator(() => null, new LogUploaderLoggerBridge(Logger));

    private LogsViewModel Page(SettingsService settings, LogUploadAvailability availability) =>
        new(settings, "device-1", _orchestrator, LocalizationManager.Instance, TimeSpan.FromSeconds(15), availability);

    [Fact]
    public async Task AvailabilityDecidesTheToggleAndTheSendButton()
    {
        var settings = NewSettings();
        settings.Settings.AutoLogUpload = true;

        var available = Page(settings, LogUploadAvailability.Available);
        Assert.True(available.IsAutoUploadEnabled && available.AutoUploadLogs && available.CanSendLogs);
        Assert.False(available.HasToggleDisabledMessage || available.HasSendDisabledMessage);

        // The administrator turns off automatic upload only; logs can still be sent by hand.
        var admin = Page(settings, LogUploadAvailability.AdminDisabled);
        // AdminDisabled shows the toggle off even though AutoLogUpload is true in settings.
        Assert.False(admin.IsAutoUploadEnabled || admin.AutoUploadLogs);
        Assert.Equal(LocalizationManager.Instance["LOGS_AUTO_UPLOAD_DISABLED_BY_ADMIN"], admin.ToggleDisabledMessage);
        Assert.True(admin.CanSendLogs);

        // With no supported region or no registration code, both automatic and manual upload are
        // blocked, and each shows a message.
        foreach (var off in new[] { LogUploadAvailability.RegionNotSupported, LogUploadAvailability.NoRegistrationCode })
        {
            var page = Page(settings, off);
            Assert.False(page.IsAutoUploadEnabled || page.CanSendLogs);
            Assert.True(page.HasToggleDisabledMessage && page.HasSendDisabledMessage);
        }

        available.AutoUploadLogs = false;
        // FlushAsync writes the change out, and a freshly made SettingsService reads it back as
        // false.
        await settings.FlushAsync();
        Assert.False(NewSettings().Settings.AutoLogUpload);
    }

    [Fact]
    public void FailedAttemptShowsItsErrorAndCoolsDownUntilThePageCloses()
    {
        // The attempt fails before the page exists; the page picks up that error and cooldown when
        // it is built.
        _orchestrator.StartUpload();
        var page = Page(NewSettings(), LogUploadAvailability.Available);

        Assert.Equal(LocalizationManager.Instance["LOGS_ERROR_NOT_SIGNED_IN"], page.ErrorMessage);
        Assert.True(page.IsCooldownActive);
        Assert.False(page.CanSendLogs);

        // Disposing the page ends the cooldown and returns the orchestrator to Idle.
        page.Dispose();
        Assert.False(page.IsCooldownActive);
        Assert.Equal(OnDemandUploadStatus.Idle, _orchestrator.CurrentState.Status);
    }
}
