/*
 * Resource actions with implicit values 0 through 4 in declaration order.
 */
namespace EUCRemoteDesktopLib.Models;

public enum PerformResourceActionType
{
    REBOOT,
    REBUILD,
    MODIFY_RUNNING_MODE_PROPERTIES,
    CHANGE_COMPUTE_TYPE,
    INCREASE_VOLUME_SIZE
}
