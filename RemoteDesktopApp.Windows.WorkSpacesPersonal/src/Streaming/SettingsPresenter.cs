/*
 * Shows the Settings window and keeps a session configuration, when one was supplied, in step with
 * theme, language, confirmation and high-DPI changes made in it. Show builds a fresh view model
 * and window, and wires lambdas that write into the session configuration and raise
 * ThemeChangeRequested or LanguageChangeRequested. It registers the window with the shared
 * SettingsWindowTracker and returns a task that completes when the window closes.
 * AdoptTrackedWindowIfAny attaches equivalent handlers to a Settings window another presenter
 * opened, keeping them in fields so DetachAdoptedHandlers can remove them. Both paths route
 * display changes through SyncDisplaySettingsToSession, which may push the scaling mode into a
 * live session window held in _sessionOwner.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System;
using DcvWpf;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming
{
    /// <summary>
    /// Opens the Settings dialog. Forwards theme, language, confirmation and display
    /// changes to the session configuration while the dialog is open.
    ///
    /// Used both from the main window (<see cref="Show"/> with showDialog = null) and
    /// in-session (<see cref="Show"/> with a showDialog callback supplied by the session).
    /// </summary>
    internal sealed class SettingsPresenter
    {
        private readonly ISettingsService _settingsService;
        private readonly ILocalizationManager _localization;
        private readonly IDeviceIdentity _deviceIdentity;
        private readonly OnDemandUploadOrchestrator _onDemandOrchestrator;
        private readonly IRegistrationStore _registrationStore;
        /// <summary>
        /// Optional; when null, every write to the session configuration is skipped, but the theme
        /// and language events are still raised.
        /// </summary>
        private readonly SessionConfiguration _sessionConfiguration;
        private readonly IMetricsSink _metricsSink;
        /// <summary>
        /// Window created by Show; cleared by that window's Closed handler (only if it is still the
        /// current one) or by CloseAllPopups.
        /// </summary>
        private Window _openWindow;
        /// <summary>
        /// Owner captured after the in-session showDialog callback, or passed at adoption;
        /// SyncDisplaySettingsToSession applies scaling live only when this is a
        /// DcvWpf.SessionWindow.
        /// </summary>
        private Window _sessionOwner;

        // The Settings window opened elsewhere and adopted by this presenter so its
        // changes are forwarded here. Null whenever no window is adopted.
        private Window _adoptedWindow;
        /// <summary>
        /// The adopted handlers are stored rather than written inline because a lambda can only be
        /// unsubscribed through the same delegate instance.
        /// </summary>
        private Action<TorteRio.UI.AppTheme> _adoptedThemeHandler;
        private Action<string> _adoptedLanguageHandler;
        private System.ComponentModel.PropertyChangedEventHandler _adoptedAppearanceHandler;
        private System.ComponentModel.PropertyChangedEventHandler _adoptedDisplayHandler;
        private EventHandler _adoptedClosedHandler;

        /// <summary>
        /// Raised with "Light", "Dark" or "System", mapped from the appearance view model's
        /// AppTheme.
        /// </summary>
        public event Action<string> ThemeChangeRequested;
        public event Action<string> LanguageChangeRequested;

        public SettingsPresenter(ISettingsService settingsService, ILocalizationManager localization,
            IDeviceIdentity deviceIdentity, OnDemandUploadOrchestrator onDemandOrchestrator,
            IRegistrationStore registrationStore, SessionConfiguration sessionConfiguration = null,
            IMetricsSink metricsSink = null)
        {
            // The first five dependencies are required; the session configuration and metrics sink
            // may be null.
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(localization, nameof(localization));
            ThrowIf.Argument.IsNull(deviceIdentity, nameof(deviceIdentity));
            ThrowIf.Argument.IsNull(onDemandOrchestrator, nameof(onDemandOrchestrator));
            ThrowIf.Argument.IsNull(registrationStore, nameof(registrationStore));

            _settingsService = settingsService;
            _localization = localization;
            _deviceIdentity = deviceIdentity;
            _onDemandOrchestrator = onDemandOrchestrator;
            _registrationStore = registrationStore;
            _sessionConfiguration = sessionConfiguration;
            _metricsSink = metricsSink;
        }

        /// <param name="showDialog">
        /// Called with the Settings window to display it on behalf of a surface that is
        /// already on-screen, e.g. the session window. Leave <c>null</c> to show it
        /// centered on screen.
        /// </param>
        public Task Show(Action<Window> showDialog = null, string initialSection = null)
        {
            // A Settings window that is already open elsewhere is activated instead.
            if (SettingsWindowTracker.Instance.TryActivateExisting(initialSection))
            {
                // The tracker handled it, so the caller gets an already-completed task instead of
                // one that waits for that window to close.
                return Task.CompletedTask;
            }

            // Reentrancy guard — if our own window is still open, just bring it forward.
            if (_openWindow != null && _openWindow.IsVisible)
            {
                // A window that is hidden but not yet closed fails the IsVisible test and falls
                // through, so a second window is created.
                TelemetryHelper.GetLauncherLogger().Info("[SettingsPresenter] Window already open — activating");
                _openWindow.Activate();
                if (!string.IsNullOrEmpty(initialSection))
                {
                    var vm = _openWindow.DataContext as SettingsWindowViewModel;
                    // The section key is matched ordinally; an unknown key leaves the current
                    // selection unchanged.
                    var section = vm?.Sections.FirstOrDefault(s => string.Equals(s.AutomationKey, initialSection, StringComparison.Ordinal));
                    if (section != null) vm.SelectSectionSilently(section);
                }
                return Task.CompletedTask;
            }

            // Completed by the Closed handler, so awaiting the returned task waits for the user to
            // close Settings.
            var tcs = new TaskCompletionSource();

            // The boolean argument tells the view model whether a session configuration exists.
            var viewModel = new SettingsWindowViewModel(_settingsService, _localization, _deviceIdentity, _onDemandOrchestrator, _registrationStore, new MonitorEnumerator(), null, _sessionConfiguration != null, _metricsSink);

            if (!string.IsNullOrEmpty(initialSection))
            {
                var section = viewModel.Sections.FirstOrDefault(s => string.Equals(s.AutomationKey, initialSection, StringComparison.Ordinal));
                if (section != null) viewModel.SelectSectionSilently(section);
            }

            var dialog = new SettingsWindow
            {
                DataContext = viewModel
            };

            viewModel.Appearance.ThemeChangeRequested += (theme) =>
            {
                // Any AppTheme other than Light or Dark, for example a system-follow value, maps
                // to "System".
                string newTheme = theme switch
                {
                    TorteRio.UI.AppTheme.Light => "Light",
                    TorteRio.UI.AppTheme.Dark => "Dark",
                    _ => "System"
                };
                if (_sessionConfiguration != null)
                    _sessionConfiguration.Theme = newTheme;

                ThemeChangeRequested?.Invoke(newTheme);

                // Before the window has loaded, the refresh is skipped.
                if (dialog.IsLoaded)
                    dialog.RefreshTheme();
            };
            viewModel.Appearance.LanguageChangeRequested += (locale) =>
            {
                if (_sessionConfiguration != null)
                    _sessionConfiguration.Locale = locale;
                LanguageChangeRequested?.Invoke(locale);
            };
            viewModel.Appearance.PropertyChanged += (_, e) =>
            {
                if (_sessionConfiguration == null)
                    return;
                // The value is read back from the settings service rather than the view model, so
                // the session copy mirrors the stored settings.
                if (e.PropertyName == nameof(AppearanceViewModel.ShowDisconnectConfirmation))
                    _sessionConfiguration.ShowDisconnectConfirmation = _settingsService.Settings.ShowDisconnectConfirmation;
                else if (e.PropertyName == nameof(AppearanceViewModel.ShowExitConfirmation))
                    _sessionConfiguration.ShowExitConfirmation = _settingsService.Settings.ShowExitConfirmation;
            };

            dialog.Closed += (_, _) =>
            {
                // The reference check keeps the close of an older dialog from clearing a newer one
                // that has already replaced it.
                if (ReferenceEquals(_openWindow, dialog))
                    _openWindow = null;

                // Final sync on close so the session gets the latest display settings.
                try { SyncDisplaySettingsToSession(); }
                catch (Exception ex) { RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WindowTrackerLog.Warn($"[SettingsPresenter] Final display sync on close failed — continuing cleanup: {ex.Message}"); }

                // Disposed after the final sync, which reads from the settings service and not
                // from this view model; the task is completed last so awaiting callers resume
                // after cleanup.
                viewModel?.Dispose();
                tcs.TrySetResult();
            };

            // Only the first DisplayViewModel among the sections is watched; if there is none,
            // display settings reach the session only through the final sync on close.
            var displayVm = viewModel.Sections.Select(s => s.SectionViewModel).OfType<DisplayViewModel>().FirstOrDefault();
            displayVm?.PropertyChanged += (_, e) =>
            {
                // Only EnableHighDpi triggers a live sync; other display properties are picked up
                // by the close-time sync.
                if (e.PropertyName == nameof(DisplayViewModel.EnableHighDpi))
                {
                    try { SyncDisplaySettingsToSession(); }
                    catch (Exception ex) { RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WindowTrackerLog.Warn($"[SettingsPresenter] Live display sync failed for {e.PropertyName}: {ex.Message}"); }
                }
            };

            _openWindow = dialog;
            // Reset so an owner from an earlier in-session dialog isn't reused when this one is
            // shown centered.
            _sessionOwner = null;
            // Registering lets the tracker report this window to TryActivateExisting and
            // GetOpenWindow.
            SettingsWindowTracker.Instance.Register(dialog);

            if (showDialog != null)
            {
                // In-session path: the caller shows the window itself.
                TelemetryHelper.GetLauncherLogger()
                    .Info("[SettingsPresenter] In-session path — invoking showDialog callback");
                showDialog(dialog);
                // If the callback assigned a DcvWpf.SessionWindow as Owner, later high-DPI changes
                // are applied to that session live.
                _sessionOwner = dialog.Owner;
            }
            else
            {
                // Normal-flow / pre-launch path: show centered on screen.
                TelemetryHelper.GetLauncherLogger()
                    .Info("[SettingsPresenter] Pre-session path — CenterScreen");
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.Show();
            }

            return tcs.Task;
        }

        /// <summary>
        /// Adopts the currently tracked Settings window (if any) so its changes are
        /// forwarded by this presenter. No-ops when there is no open window or it is
        /// the presenter's own window.
        /// </summary>
        public void AdoptTrackedWindowIfAny()
        {
            var openSettings = SettingsWindowTracker.Instance.GetOpenWindow();
            // The presenter's own window is skipped because Show already wired its handlers;
            // adopting it too would forward every change twice.
            if (openSettings == null || ReferenceEquals(openSettings, _openWindow))
                return;
            // With a null owner, an adopted window's high-DPI changes update the session
            // configuration but never reach a session window directly.
            AdoptExistingWindow(openSettings, owner: null);
        }

        /// <summary>
        /// Adopts a Settings window opened by a different presenter so theme / language /
        /// ShowDisconnect / ShowExit / display changes made while it is open reach the
        /// session configuration immediately.
        /// </summary>
        private void AdoptExistingWindow(SettingsWindow window, Window owner)
        {
            // Re-adopting the same window only updates the owner, which avoids stacking a second
            // set of handlers.
            if (ReferenceEquals(_adoptedWindow, window))
            {
                // Same window — just refresh the session-owner association.
                _sessionOwner = owner;
                return;
            }

            // The previous adoption is removed before the data-context check, so a skipped adopt
            // leaves nothing adopted.
            DetachAdoptedHandlers();

            if (window.DataContext is not SettingsWindowViewModel viewModel)
            {
                TelemetryHelper.GetLauncherLogger()
                    .Warning("[SettingsPresenter] Adopt skipped — existing Settings window has no SettingsWindowViewModel");
                return;
            }

            _sessionOwner = owner;
            _adoptedWindow = window;

            _adoptedThemeHandler = (theme) =>
            {
                string newTheme = theme switch
                {
                    TorteRio.UI.AppTheme.Light => "Light",
                    TorteRio.UI.AppTheme.Dark => "Dark",
                    _ => "System"
                };
                if (_sessionConfiguration != null)
                    _sessionConfiguration.Theme = newTheme;
                // The invoke is wrapped so a failing subscriber cannot prevent the window's own
                // theme refresh below.
                try { ThemeChangeRequested?.Invoke(newTheme); }
                catch (Exception ex)
                {
                    TelemetryHelper.GetLauncherLogger()
                        .Warning("[SettingsPresenter] Theme forward to session failed (session likely ended): " + ex.Message);
                }
                if (window.IsLoaded)
                    window.RefreshTheme();
            };
            viewModel.Appearance.ThemeChangeRequested += _adoptedThemeHandler;

            _adoptedLanguageHandler = (locale) =>
            {
                if (_sessionConfiguration != null)
                    _sessionConfiguration.Locale = locale;
                try { LanguageChangeRequested?.Invoke(locale); }
                catch (Exception ex)
                {
                    TelemetryHelper.GetLauncherLogger()
                        .Warning("[SettingsPresenter] Language forward to session failed (session likely ended): " + ex.Message);
                }
            };
            viewModel.Appearance.LanguageChangeRequested += _adoptedLanguageHandler;

            _adoptedAppearanceHandler = (_, e) =>
            {
                if (_sessionConfiguration == null)
                    return;
                if (e.PropertyName == nameof(AppearanceViewModel.ShowDisconnectConfirmation))
                    _sessionConfiguration.ShowDisconnectConfirmation = _settingsService.Settings.ShowDisconnectConfirmation;
                else if (e.PropertyName == nameof(AppearanceViewModel.ShowExitConfirmation))
                    _sessionConfiguration.ShowExitConfirmation = _settingsService.Settings.ShowExitConfirmation;
            };
            viewModel.Appearance.PropertyChanged += _adoptedAppearanceHandler;

            var displayVm = viewModel.Sections
                .Select(s => s.SectionViewModel)
                .OfType<DisplayViewModel>()
                .FirstOrDefault();
            if (displayVm != null)
            {
                _adoptedDisplayHandler = (_, e) =>
                {
                    if (e.PropertyName == nameof(DisplayViewModel.EnableHighDpi))
                    {
                        try { SyncDisplaySettingsToSession(); }
                        catch (Exception ex) { RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WindowTrackerLog.Warn($"[SettingsPresenter] Live display sync (adopted window) failed for {e.PropertyName}: {ex.Message}"); }
                    }
                };
                displayVm.PropertyChanged += _adoptedDisplayHandler;
            }

            // The sync runs before detaching while _adoptedWindow is still set, so
            // SyncDisplaySettingsToSession can still apply scaling to a session window.
            _adoptedClosedHandler = (_, _) =>
            {
                // Final sync before detaching.
                try { SyncDisplaySettingsToSession(); }
                catch (Exception ex) { RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.WindowTrackerLog.Warn($"[SettingsPresenter] Final display sync on adopted-window close failed — continuing detach: {ex.Message}"); }
                DetachAdoptedHandlers();
            };
            window.Closed += _adoptedClosedHandler;

            TelemetryHelper.GetLauncherLogger()
                .Info("[SettingsPresenter] Adopted existing Settings window — in-session live-sync attached");
        }

        /// <summary>
        /// Calling this twice is harmless: the second call finds _adoptedWindow null and returns.
        /// </summary>
        private void DetachAdoptedHandlers()
        {
            var w = _adoptedWindow;
            if (w == null) return;

            // The view model is looked up again through DataContext, and the display view model
            // below through the same first-match query used when subscribing.
            if (w.DataContext is SettingsWindowViewModel vm)
            {
                if (_adoptedThemeHandler != null)
                    vm.Appearance.ThemeChangeRequested -= _adoptedThemeHandler;
                if (_adoptedLanguageHandler != null)
                    vm.Appearance.LanguageChangeRequested -= _adoptedLanguageHandler;
                if (_adoptedAppearanceHandler != null)
                    vm.Appearance.PropertyChanged -= _adoptedAppearanceHandler;
                if (_adoptedDisplayHandler != null)
                {
                    var displayVm = vm.Sections
                        .Select(s => s.SectionViewModel)
                        .OfType<DisplayViewModel>()
                        .FirstOrDefault();
                    if (displayVm != null)
                        displayVm.PropertyChanged -= _adoptedDisplayHandler;
                }
            }

            // The Closed handler is removed even when the view model can't be found; every field
            // is then reset so the next adoption starts clean.
            if (_adoptedClosedHandler != null)
                w.Closed -= _adoptedClosedHandler;

            _adoptedWindow = null;
            _adoptedThemeHandler = null;
            _adoptedLanguageHandler = null;
            _adoptedAppearanceHandler = null;
            _adoptedDisplayHandler = null;
            _adoptedClosedHandler = null;
        }

        /// <summary>
        /// Mirrors the display settings from SettingsService to SessionConfiguration.
        /// </summary>
        private void SyncDisplaySettingsToSession()
        {
            // Without a session configuration there is nothing to mirror, and nothing is logged.
            if (_sessionConfiguration == null)
                return;

            var settings = _settingsService.Settings;
            // EnableHighDpi true gives "noscaling" and false gives "scaling"; the change is
            // detected before assigning, so a repeat sync with the same value doesn't re-apply to
            // the session.
            string desiredScalingMode = settings.EnableHighDpi ? "noscaling" : "scaling";
            bool scalingModeChanged = _sessionConfiguration.ScalingMode != desiredScalingMode;
            _sessionConfiguration.ScalingMode = desiredScalingMode;

            // When the value changed and a session window owns the dialog, apply the
            // scaling mode to the running session directly.
            if (scalingModeChanged && _sessionOwner is DcvWpf.SessionWindow sw)
            {
                // Only while a Settings window is still open or adopted.
                if (_openWindow != null || _adoptedWindow != null)
                {
                    try
                    {
                        // The same true/false mapping as the string above, expressed as the
                        // session window's ScalingMode value.
                        DcvWpf.ScalingMode target = settings.EnableHighDpi
                            ? DcvWpf.ScalingMode.NoScaling
                            : DcvWpf.ScalingMode.Scaling;
                        sw.ApplyScalingMode(target);
                    }
                    catch
                    {
                        // Best-effort — the session may be tearing down or disposed.
                    }
                }
            }

            // Logged on every sync, including repeats where nothing changed.
            TelemetryHelper.GetLauncherLogger()
                .Info($"[SettingsPresenter] SyncDisplaySettingsToSession: Scaling={_sessionConfiguration.ScalingMode}");
        }

        /// <summary>
        /// Both steps are queued asynchronously on the windows' dispatchers, but _openWindow is
        /// cleared at once so later Show calls do not treat the old window as open.
        /// </summary>
        public void CloseAllPopups()
        {
            var adopted = _adoptedWindow;
            if (adopted != null)
                adopted.Dispatcher.InvokeAsync(DetachAdoptedHandlers);

            var window = _openWindow;
            _openWindow = null;
            if (window == null)
                return;
            // Close on the window's dispatcher; exceptions during close are ignored.
            window.Dispatcher.InvokeAsync(() =>
            {
                // Once this window closes, its Closed handler finds _openWindow already null,
                // skips clearing it, and still completes the task returned by Show.
                try { window.Close(); } catch { }
            });
        }
    }
}
