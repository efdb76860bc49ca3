namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Presenters;

using System.Windows;
using System.Windows.Threading;

using Amazon.CalmeNix;

using DcvWpf;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.InSession;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.InSession;

using ILogger = Amazon.CalmeNix.ILogger;

/// <summary>
/// WorkSpaces Personal implementation of <see cref="IAboutPresenter"/>.
/// Owns the dialog lifecycle entirely. DCV calls ShowAbout and forgets.
/// </summary>
internal sealed class InSessionAboutPresenter : IAboutPresenter {
    private readonly ILogger _logger;
    private Window? _openDialog;
    private volatile bool _sessionDisconnected;

    /// <summary>
    /// Both constructors share one launcher logger, so every presenter writes into the launcher's
    /// telemetry stream.
    /// </summary>
    public InSessionAboutPresenter() {
        _logger = TelemetryHelper.GetLauncherLogger();
        _logger.Info("[InSessionAboutPresenter] Constructed");
    }

    /// <summary>
    /// Shows the About dialog. Called by DCV's AboutDelegate on every dialog open.
    /// Owns the dialog lifecycle — creation, activation, and visibility are
    /// all managed here. Skipped once the session has disconnected.
    /// </summary>
    public void ShowAbout(Action<Window>? showDialog = null) {
        _logger.Info($"[InSessionAboutPresenter] ShowAbout INVOKED — hasShowDialog={showDialog != null}");
        // Once CloseAllPopups has run, no new About window opens for this presenter, even when the
        // session's DCV side asks again.
        if (_sessionDisconnected) {
            _logger.Info("[InSessionAboutPresenter] Session already disconnected, skipping");
            return;
        }

        // Check whether an About window tracked by SharedWindowTracker is already
        // alive; if so, just activate it and bail out.
        if (SharedWindowTracker.Instance.TryActivateExisting<AboutPopupWindow>()) {
            _logger.Info("[InSessionAboutPresenter] Found existing About window via SharedWindowTracker — activated");
            return;
        }

        // A second guard for the case where the tracker no longer holds the window but this
        // presenter's own reference is still visible.
        if (_openDialog is { IsVisible: true }) {
            _logger.Info("[InSessionAboutPresenter] Dialog already open — activating");
            _openDialog.Activate();
            return;
        }

        try {
            var viewModel = new AboutPopupViewModel();
            var dialog    = new AboutPopupWindow(viewModel);

            // Clear only when the closing window is still the tracked one, so a late Closed from
            // an older dialog cannot drop a newer one.
            dialog.Closed += (_, _) => {
                if (_openDialog == dialog) {
                    _openDialog = null;
                }
            };

            _openDialog = dialog;
            // Registered before it is shown so a quick second ShowAbout finds it through the
            // tracker and activates it instead of opening a duplicate.
            SharedWindowTracker.Instance.Register(dialog);

            if (showDialog != null) {
                // Launcher's ShowWithinSession — positions relative to the
                // DCV float-over-desktop window.
                showDialog(dialog);
            } else {
                // Standalone fallback
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.Show();
            }

            _logger.Info("[InSessionAboutPresenter] About dialog shown — hasShowDialog={0}", showDialog != null);
        } catch (Exception ex) {
            // Failures are logged and swallowed so a broken About window never throws back into
            // the DCV caller.
            _logger.Error("[InSessionAboutPresenter] ShowAbout threw — " + ex.Message);
        }
    }

    /// <summary>
    /// Closes all popups/dialogs. Called by DCV's CleanUpPopups on every
    /// OnDisconnect path (user-initiated, idle, error, etc.).
    /// </summary>
    public void CloseAllPopups() {
        // Set first and outside the dispatcher, so a ShowAbout arriving before the queued close
        // runs is already refused.
        _sessionDisconnected = true;
        _logger.Info("[InSessionAboutPresenter] CloseAllPopups INVOKED");

        // The close is queued to the UI thread because this may be called from a disconnect path
        // off that thread. With no Application or Dispatcher, nothing is queued and any open
        // dialog stays.
        _ = Application.Current?.Dispatcher?.InvokeAsync(() => {
            var dialog = _openDialog;
            if (dialog == null) {
                return;
            }

            try {
                dialog.Close();
            } catch {
                // already closed
            }

            // Cleared even if Close threw, so the next ShowAbout check does not treat a dead
            // window as open.
            _openDialog = null;
        });
    }
}
