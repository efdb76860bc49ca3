/*
 * Seventeen workspace states, numbered 0 to 16 in declaration order. Each Display description is
 * the name without its WORKSPACE_STATE_ prefix.
 */
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models;

public enum WorkspaceState
{
    /// <summary>
    /// UNKNOWN is 0, so default(WorkspaceState) and any unset field read as unknown. Reordering
    /// members would change every stored or cast numeric value.
    /// </summary>
    [Display(Description = "UNKNOWN")] WORKSPACE_STATE_UNKNOWN ,
    [Display(Description = "PENDING")] WORKSPACE_STATE_PENDING ,
    [Display(Description = "HEALTHY")] WORKSPACE_STATE_HEALTHY ,
    [Display(Description = "UNHEALTHY")] WORKSPACE_STATE_UNHEALTHY ,
    [Display(Description = "SUSPENDED")] WORKSPACE_STATE_SUSPENDED ,
    [Display(Description = "RESUMING")] WORKSPACE_STATE_RESUMING ,
    [Display(Description = "SUSPENDING")] WORKSPACE_STATE_SUSPENDING ,
    [Display(Description = "TERMINATED")] WORKSPACE_STATE_TERMINATED ,
    [Display(Description = "UNAVAILABLE")] WORKSPACE_STATE_UNAVAILABLE ,
    [Display(Description = "ADMIN_MAINTENANCE")] WORKSPACE_STATE_ADMIN_MAINTENANCE ,
    /// <summary>
    /// The prefix alone separates ADMIN_MAINTENANCE, which is 9, from MAINTENANCE, which is 10.
    /// </summary>
    [Display(Description = "MAINTENANCE")] WORKSPACE_STATE_MAINTENANCE ,
    [Display(Description = "REBUILDING")] WORKSPACE_STATE_REBUILDING ,
    [Display(Description = "REBOOTING")] WORKSPACE_STATE_REBOOTING ,
    [Display(Description = "UPDATING")] WORKSPACE_STATE_UPDATING ,
    [Display(Description = "STARTING")] WORKSPACE_STATE_STARTING ,
    [Display(Description = "STOPPED")] WORKSPACE_STATE_STOPPED ,
    [Display(Description = "TERMINATING")] WORKSPACE_STATE_TERMINATING
}
