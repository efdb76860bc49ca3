/*
 * Opens a single Workspace Info popup showing the session information dictionary, session id and
 * start time, and shuts it down when the session ends. ShowWorkspaceInfo refuses once the session
 * is marked disconnected. Otherwise it focuses a window found by SharedWindowTracker or held in
 * _openDialog before creating a new one. CloseAllPopups sets the disconnected flag and queues the
 * close on the application dispatcher. The flag is never reset, so after CloseAllPopups this
 * presenter opens nothing more.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.InSession;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.InSession;

using Amazon.CalmeNix;
using System.Windows;
using DcvWpf;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Presents the Workspace Info popup with session technical details.
/// </summary>
internal sealed class InSessionWorkspaceInfoPresenter : IWorkspaceInfoPresenter
{
    public InSessionWorkspaceInfoPresenter(
        Dictionary<string, string> sessionInformation,
        string sessionId)
    {
        _sessionInformation = sessionInformation;
        _sessionId = sessionId;
        _logger = TelemetryHelper.GetLauncherLogger();
    }

    public void ShowWorkspaceInfo(Action<Window>? showDialog = null)
    {
        _logger.Info("[WorkspaceInfoPresenter] ShowWorkspaceInfo invoked");
        if (_sessionDisconnected)
        {
            _logger.Debug("[WorkspaceInfoPresenter] Session already disconnected, skipping");
            return;
        }

        // Check for an existing window to focus instead of opening another
        if (SharedWindowTracker.Instance.TryActivateExisting<WorkspaceInfoPopupWindow>())
        {
            _logger.Info("[WorkspaceInfoPresenter] Found existing WorkspaceInfo window via SharedWindowTracker — activated");
            return;
        }

        Window? existingWindow = _openDialog;
        // Here an open window means a visible one; a hidden or closed dialog that is still
        // referenced falls through and a new one replaces it.
        if (existingWindow != null && existingWindow.IsVisible)
        {
            _logger.Info("[WorkspaceInfoPresenter] Dialog already open — activating");
            _openDialog.Activate();
            return;
        }
        try
        {
            var viewModel = new WorkspaceInfoPopupViewModel(
                _sessionInformation,
                _sessionId,
                _sessionStartTime);

            var dialog = new WorkspaceInfoPopupWindow(viewModel);
            dialog.Closed += (_, _) =>
            {
                if (ReferenceEquals(_openDialog, dialog)) _openDialog = null;
            };
            _openDialog = dialog;
            SharedWindowTracker.Instance.Register(dialog);

            if (showDialog is not null)
            {
                showDialog(dialog);
            }
            else
            {
                dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                dialog.Show();
            }
            _logger.Info("[WorkspaceInfoPresenter] Dialog shown — hasShowDialog={0}",
                showDialog is not null);
        }
        catch (Exception ex)
        {
            _logger.Error("[WorkspaceInfoPresenter] ShowWorkspaceInfo failed — " + ex.Message);
        }
    }

    public void CloseAllPopups()
    {
        _sessionDisconnected = true;
        _logger.Info("[WorkspaceInfoPresenter] CloseAllPopups invoked");
        // If there is no current Application or dispatcher, nothing is queued and the dialog stays
        // open, though the disconnected flag is already set. The field is read inside the queued
        // action, not at call time.
        System.Windows.Application.Current?.Dispatcher?.InvokeAsync(() =>
        {
            Window? dialog = _openDialog;
            if (dialog == null) return;
            try
            {
                dialog.Close();
            }
            catch
            {
                // best-effort
            }
            _openDialog = null;
        });
    }

    private readonly ILogger _logger;
    private readonly Dictionary<string, string> _sessionInformation;
    private readonly string _sessionId;
    /// <summary>
    /// Captured when the presenter is constructed and passed unchanged to every popup's view model.
    /// </summary>
    private readonly DateTime _sessionStartTime = DateTime.Now;
    private Window? _openDialog;
    /// <summary>
    /// Written by CloseAllPopups and read at the start of ShowWorkspaceInfo; volatile so a write
    /// made on one thread is seen by a read on another.
    /// </summary>
    private volatile bool _sessionDisconnected;
}
