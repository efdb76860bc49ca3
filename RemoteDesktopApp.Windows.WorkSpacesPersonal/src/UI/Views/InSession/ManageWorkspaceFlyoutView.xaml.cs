using System;
using System.Linq;
using System.Windows.Controls;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.InSession;

internal partial class ManageWorkspaceFlyoutView : UserControl
{
    public ManageWorkspaceFlyoutView()
    {
        InitializeComponent();
    }
}

/// <summary>
/// ViewModel for the manage-workspace popup, exposing per-action authorization flags.
/// </summary>
internal class ManageWorkspacePopupViewModel
{
    public bool ShowChangeComputeType { get; }
    public bool ShowIncreaseStorage { get; }
    public bool ShowSwitchRunningMode { get; }
    public bool ShowRestart { get; }
    public bool ShowRebuild { get; }

    /// <summary>True if at least one action button should be visible.</summary>
    public bool HasAnyAction { get; }

    /// <summary>True when Restart and at least one non-destructive item exist.</summary>
    public bool ShowTopSeparator { get; }

    /// <summary>
    /// Each flag depends only on whether the broker listed that action type for this resource.
    /// </summary>
    internal ManageWorkspacePopupViewModel(StreamableResource resource)
    {
        ShowChangeComputeType = IsActionAuthorized(resource, "CHANGE_COMPUTE_TYPE");
        ShowIncreaseStorage   = IsActionAuthorized(resource, "INCREASE_VOLUME_SIZE");
        ShowSwitchRunningMode = IsActionAuthorized(resource, "MODIFY_RUNNING_MODE_PROPERTIES");
        ShowRestart           = IsActionAuthorized(resource, "REBOOT");
        ShowRebuild           = IsActionAuthorized(resource, "REBUILD");

        // Lets the view hide or disable the popup entirely when the user may perform nothing.
        HasAnyAction = ShowChangeComputeType || ShowIncreaseStorage
                       || ShowSwitchRunningMode || ShowRestart || ShowRebuild;

        // Show the separator when there are primary actions AND the Restart action.
        ShowTopSeparator = ShowRestart && (ShowChangeComputeType || ShowIncreaseStorage || ShowSwitchRunningMode);
    }

    private static bool IsActionAuthorized(StreamableResource resource, string actionType)
    {
        var actions = resource.ActionsAuthorized;
        if (actions == null) return false;
        // Case-insensitive match so "reboot" and "REBOOT" both authorise; duplicates are harmless.
        // A null action list means no actions are shown.
        return actions.Any(a => string.Equals(a.ActionType, actionType, StringComparison.OrdinalIgnoreCase));
    }
}
