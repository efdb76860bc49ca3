/*
 * Maps each self-service action to its view model and window, records a menu-click metric, shows
 * the window and records a cancel metric when it was not confirmed. ShowDialog picks the branch, a
 * Show…Dialog method builds the view model and window, and ShowDialogWindow shows it and does the
 * bookkeeping. In-session instances keep open windows in _openWindows so a second request is
 * dropped while one is showing. Pre-session instances never touch that dictionary.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.SelfService;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.SelfService;

using DcvWpf;

using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;

using Amazon.CalmeNix;
using System.Windows;
using Amazon.CalmeNix.Metrics;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Manages the windows for in-session self-service actions. While an in-session
/// window is open, further requests are ignored; pre-session windows are not tracked.
/// </summary>
internal sealed class SelfServiceOrchestrator
{
    private readonly ILogger _logger;
    private readonly StreamableResource _resource;
    private readonly WorkspaceSelfService _workspaceSelfService;
    private readonly Func<WorkSpaceSelfServiceRequestContext> _workspaceSelfServiceRequestFactory;
    private readonly bool _isPreSession;
    /// <summary>
    /// Optional; may be null and is passed as is to MenuClickMetrics.
    /// </summary>
    private readonly Amazon.CalmeNix.Metrics.IMetricsSink _metricsSink;
    /// <summary>
    /// Keyed by action; filled and emptied only when _isPreSession is false.
    /// </summary>
    private readonly Dictionary<WorkspaceSelfServiceAction, Window> _openWindows = [];

    public SelfServiceOrchestrator(
        StreamableResource resource,
        WorkspaceSelfService selfService,
        Func<WorkSpaceSelfServiceRequestContext> requestFactory,
        ILogger logger,
        bool isPreSession = false,
        Amazon.CalmeNix.Metrics.IMetricsSink metricsSink = null)
    {
        ThrowIf.Argument.IsNull(resource, nameof(resource));
        ThrowIf.Argument.IsNull(selfService, nameof(selfService));
        ThrowIf.Argument.IsNull(requestFactory, nameof(requestFactory));
        ThrowIf.Argument.IsNull(logger, nameof(logger));

        _resource = resource;
        _workspaceSelfService = selfService;
        _workspaceSelfServiceRequestFactory = requestFactory;
        _logger = logger;
        _isPreSession = isPreSession;
        _metricsSink = metricsSink;
    }

    public void ShowDialog(WorkspaceSelfServiceAction action, Action<Window> showDialog = null)
    {
        // Pre-session windows can stack, so the guard applies only to in-session windows.
        if (!_isPreSession && _openWindows.Count > 0)
        {
            return;
        }

        // An action without a case here does nothing and records no metric.
        switch (action)
        {
            case WorkspaceSelfServiceAction.ModifyRunningModeProperties:
                MenuClickMetrics.Emit(_metricsSink, "SwitchRunningMode");
                ShowSwitchRunningModeDialog(showDialog);
                break;
            case WorkspaceSelfServiceAction.ChangeComputeType:
                MenuClickMetrics.Emit(_metricsSink, "ChangeComputeType");
                ShowChangeComputeTypeDialog(showDialog);
                break;
            case WorkspaceSelfServiceAction.IncreaseVolumeSize:
                MenuClickMetrics.Emit(_metricsSink, "ChangeDiskSize");
                ShowIncreaseDiskSizeDialog(showDialog);
                break;
            case WorkspaceSelfServiceAction.Reboot:
                MenuClickMetrics.Emit(_metricsSink, "Restart");
                ShowRebootDialog(showDialog);
                break;
            case WorkspaceSelfServiceAction.Rebuild:
                MenuClickMetrics.Emit(_metricsSink, "RebuildWorkSpace");
                ShowRebuildDialog(showDialog);
                break;
        }
    }

    private void ShowSwitchRunningModeDialog(Action<Window> showDialog)
    {
        var vm = new SwitchRunningModeViewModel(
            _resource, _workspaceSelfService, _workspaceSelfServiceRequestFactory, _logger);
        var dialog = new SwitchRunningModeWindow { DataContext = vm };

        ShowDialogWindow(dialog, WorkspaceSelfServiceAction.ModifyRunningModeProperties, showDialog);
    }

    private void ShowChangeComputeTypeDialog(Action<Window> showDialog)
    {
        // Only the compute-type and confirm dialogs are told whether they run pre-session.
        var vm = new ChangeComputeTypeViewModel(
            _resource, _workspaceSelfService, _workspaceSelfServiceRequestFactory, _logger, _isPreSession);
        var dialog = new ChangeComputeTypeWindow { DataContext = vm };

        ShowDialogWindow(dialog, WorkspaceSelfServiceAction.ChangeComputeType, showDialog);
    }

    private void ShowIncreaseDiskSizeDialog(Action<Window> showDialog)
    {
        var vm = new IncreaseDiskSizeViewModel(
            _resource, _workspaceSelfService, _workspaceSelfServiceRequestFactory, _logger);
        var dialog = new IncreaseDiskSizeWindow { DataContext = vm };

        ShowDialogWindow(dialog, WorkspaceSelfServiceAction.IncreaseVolumeSize, showDialog);
    }

    private void ShowRebootDialog(Action<Window> showDialog)
    {
        var vm = ConfirmActionViewModel.ForReboot(
            _workspaceSelfService, _workspaceSelfServiceRequestFactory, _logger, _isPreSession);
        var dialog = new ConfirmActionWindow { DataContext = vm };

        ShowDialogWindow(dialog, WorkspaceSelfServiceAction.Reboot, showDialog);
    }

    private void ShowRebuildDialog(Action<Window> showDialog)
    {
        // Rebuild also receives the resource; reboot does not.
        var vm = ConfirmActionViewModel.ForRebuild(
            _workspaceSelfService, _workspaceSelfServiceRequestFactory, _logger, _isPreSession, _resource);
        var dialog = new ConfirmActionWindow { DataContext = vm };

        ShowDialogWindow(dialog, WorkspaceSelfServiceAction.Rebuild, showDialog);
    }

    private void ShowDialogWindow(Window dialog, WorkspaceSelfServiceAction action, Action<Window> showDialog)
    {
        // Registering before showing means a ShowDialog call made while the modal loop runs
        // already sees the window and returns.
        if (!_isPreSession)
        {
            _openWindows[action] = dialog;
            // Removing on Closed covers windows that close after a callback has returned. Remove
            // on a missing key just returns false, so the second removal in finally is harmless.
            dialog.Closed += (_, _) => _openWindows.Remove(action);
        }
        try
        {
            if (showDialog != null)
            {
                showDialog(dialog);
            }
            else
            {
                // Default path: owned by the main window when there is one, centered on it, and
                // modal, so this call blocks until the window closes.
                dialog.Owner = System.Windows.Application.Current?.MainWindow;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
        }
        finally
        {
            if (!_isPreSession)
            {
                // The entry is removed as soon as showing returns or throws: after the window
                // closes on the modal path, but right after the callback returns when one is
                // given.
                _openWindows.Remove(action);
            }
        }
        // Skipped when showing throws, so no cancel is recorded then. DialogResult is read as soon
        // as showing returns.
        EmitCancelIfNotConfirmed(_metricsSink, action, dialog.DialogResult);
    }

    /// <summary>
    /// Emits the "canceled the self-service action" metric unless the action confirmed.
    /// DialogResult is true only on a successful confirm; false and null (closed via the X
    /// button or Esc) both read as a cancel.
    /// </summary>
    internal static void EmitCancelIfNotConfirmed(
        Amazon.CalmeNix.Metrics.IMetricsSink sink,
        WorkspaceSelfServiceAction action,
        bool? dialogResult)
    {
        // Example: Reboot closed with Esc gives null, so the sink gets CancelSelfServiceAction
        // with value "Reboot"; a confirm that set true records nothing.
        if (dialogResult != true)
        {
            MenuClickMetrics.EmitWithValue(sink, "CancelSelfServiceAction", action.ToString());
        }
    }

}
