/*
 * Decides whether a workspace state, together with its first pending action text, blocks use, and
 * returns the client error code or null. The pending action is trimmed and parsed first, and
 * missing or unrecognized text counts as no pending action.
 */
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

/// <summary>
/// Canonical workspace state → client error code mappings.
/// </summary>
public static class WorkspaceStateErrors
{
    /// <summary>
    /// Returns the client error code for a blocking workspace state, or null if the state
    /// is not blocking. A generic error pending action blocks any state that has no
    /// more specific mapping.
    /// </summary>
    public static ErrorCode? GetBlockingError(
        WorkspaceState workspaceState,
        string? firstPendingAction)
    {
        // Parsed once up front, though only STOPPED, MAINTENANCE and unlisted states consult it.
        var pendingAction = ParsePendingAction(firstPendingAction);
        switch (workspaceState)
        {
            // These four states block regardless of any pending action.
            case WorkspaceState.WORKSPACE_STATE_SUSPENDED:
                return ErrorCode.AdminSuspendedSession;
            case WorkspaceState.WORKSPACE_STATE_TERMINATED:
                return ErrorCode.GetResourceTerminatedError;
            case WorkspaceState.WORKSPACE_STATE_TERMINATING:
                return ErrorCode.TerminatingSession;
            case WorkspaceState.WORKSPACE_STATE_REBOOTING:
                return ErrorCode.UserInitiatedRebootInProgress;
            case WorkspaceState.WORKSPACE_STATE_STOPPED:
                // E.g. " REBOOT " trims to Reboot and returns null, while "FOO" is read as None
                // and gives WorkspaceStopped.
                return pendingAction switch
                {
                    PendingAction.None => ErrorCode.WorkspaceStopped,
                    PendingAction.GenericError => ErrorCode.GenericBackendSingleResourceError,
                    _ => null,
                };
            case WorkspaceState.WORKSPACE_STATE_MAINTENANCE:
                // MAINTENANCE blocks only with no pending action. GENERIC_ERROR here returns null.
                return pendingAction == PendingAction.None
                    ? ErrorCode.GetResourceMaintenanceError
                    : null;
            default:
                return pendingAction == PendingAction.GenericError
                    ? ErrorCode.GenericBackendSingleResourceError
                    : null;
        }
    }

    /// <summary>
    /// Matching is case-sensitive after trimming, so "reboot" falls through to None.
    /// </summary>
    private static PendingAction ParsePendingAction(string? raw) =>
        raw?.Trim() switch
        {
            "REBOOT" => PendingAction.Reboot,
            "CHANGE_COMPUTE_TYPE" => PendingAction.ChangeComputeType,
            "GENERIC_ERROR" => PendingAction.GenericError,
            "NONE" or null or "" => PendingAction.None,
            _ => PendingAction.None,
        };

    private enum PendingAction
    {
        None = 0,
        Reboot = 1,
        ChangeComputeType = 2,
        GenericError = 3,
    }
}
