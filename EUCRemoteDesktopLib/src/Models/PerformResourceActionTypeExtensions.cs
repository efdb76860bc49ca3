/*
 * Maps each resource action type to the same operation name that WorkspaceSelfServiceImpl passes
 * to its metric scopes.
 */
namespace EUCRemoteDesktopLib.Models;

public static class PerformResourceActionTypeExtensions
{
    public static string ActionToOperation(this PerformResourceActionType actionType)
    {
        // There is no discard arm, so any enum value not listed here throws
        // SwitchExpressionException.
        return actionType switch
        {
            PerformResourceActionType.REBOOT => "Reboot",
            PerformResourceActionType.REBUILD => "Rebuild",
            PerformResourceActionType.INCREASE_VOLUME_SIZE => "IncreaseVolumeSize",
            PerformResourceActionType.CHANGE_COMPUTE_TYPE => "ChangeComputeType",
            PerformResourceActionType.MODIFY_RUNNING_MODE_PROPERTIES => "ModifyRunningMode"
        };
    }
}
