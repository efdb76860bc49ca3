/*
 * Opens the in-session Feedback popup at most once and shares it with other presenters through
 * SharedWindowTracker. ShowFeedback first tries to focus a popup registered with the tracker, then
 * the one held in _openPopup, and only then builds a FeedbackPopupViewModel and window. _openPopup
 * is the state both methods share; the window's Closed handler or CloseAllPopups clears it.
 * Failures while building or showing are logged, not thrown.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

using Amazon.CalmeNix;
using System.Windows;

using DcvWpf;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Presents the in-session Feedback popup.
/// </summary>
internal sealed class InSessionFeedbackPresenter : IFeedbackPresenter
{
    private readonly IApertureClient _apertureClient;
    private readonly IFeedbackService _feedbackService;
    /// <summary>
    /// Built once in the constructor from regionKey and sessionId, so every popup from this
    /// presenter gets the same context.
    /// </summary>
    private readonly IFeedbackContextProvider _contextProvider;
    private readonly ILogger _logger;

    /// <summary>
    /// Popup this presenter opened and has not yet seen closed; null when none.
    /// </summary>
    private FeedbackPopupWindow? _openPopup;

    public InSessionFeedbackPresenter(
        IApertureClient apertureClient,
        IFeedbackService feedbackService,
        string regionKey,
        string sessionId)
    {
        ThrowIf.Argument.IsNull(apertureClient, nameof(apertureClient));
        ThrowIf.Argument.IsNull(feedbackService, nameof(feedbackService));
        ThrowIf.Argument.IsNullOrWhitespace(sessionId, nameof(sessionId));

        _apertureClient = apertureClient;
        _feedbackService = feedbackService;
        _contextProvider = new InSessionFeedbackContextProvider(regionKey, sessionId);
        _logger = TelemetryHelper.GetLauncherLogger();
    }

    public void ShowFeedback(Action<Window>? showDialog = null)
    {
        // If already open for another presenter instance, activate the existing one.
        if (SharedWindowTracker.Instance.TryActivateExisting<FeedbackPopupWindow>())
        {
            _logger.Info("[InSessionFeedbackPresenter] Found existing Feedback popup via SharedWindowTracker — activated");
            return;
        }

        // Guard against duplicate popups from rapid menu clicks on the same presenter.
        FeedbackPopupWindow? existing = _openPopup;
        // Only a loaded window counts as open; a stale reference that is not loaded falls through
        // and a new popup is built.
        if (existing is not null && existing.IsLoaded)
        {
            _logger.Info("[InSessionFeedbackPresenter] Popup already open; activating");
            try { existing.Activate(); }
            catch { /* best-effort */ }
            return;
        }

        try
        {
            var viewModel = new FeedbackPopupViewModel(
                _apertureClient, _feedbackService, _contextProvider, null);

            var popup = new FeedbackPopupWindow(viewModel);
            popup.Closed += (_, _) =>
            {
                // Clears the field only if it still points at this popup, so closing an older
                // popup cannot wipe the reference to a newer one.
                if (ReferenceEquals(_openPopup, popup)) _openPopup = null;
            };
            _openPopup = popup;

            // Register with shared tracker so other presenter instances can find and
            // focus the existing popup.
            SharedWindowTracker.Instance.Register(popup);

            if (showDialog is not null)
            {
                // The caller's callback takes over placement and showing; without one the popup is
                // shown modelessly, centered on screen.
                showDialog(popup);
            }
            else
            {
                popup.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                popup.Show();
            }

            _logger.Info("[InSessionFeedbackPresenter] Popup shown — hasShowDialog={HasShowDialog}",
                showDialog is not null);
        }
        catch (Exception ex)
        {
            // Defensive against unexpected errors, e.g. the window's constructor throwing.
            _logger.Error("[InSessionFeedbackPresenter] ShowFeedback threw — {Message}", ex.Message);
        }
    }

    public void CloseAllPopups()
    {
        var popup = _openPopup;
        _logger.Info("[InSessionFeedbackPresenter] CloseAllPopups — HasOpenPopup: {HasPopup}", popup is not null);
        if (popup is null) return;

        try
        {
            // Close is queued on the popup's own dispatcher, so it runs later on that thread and
            // this call returns without waiting.
            popup.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    popup.Close();
                }
                catch
                {
                    // best-effort
                }
            });
        }
        finally
        {
            // Cleared in finally so the reference is dropped even if queuing the close throws; the
            // popup's Closed handler then finds a different value and leaves the field alone.
            _openPopup = null;
        }
    }
}
