/*
 * Lists operational states, each tagged with a Display description equal to the member name
 * without its WORKSPACE_OPERATIONAL_STATE_ prefix. For example, the description for
 * WORKSPACE_OPERATIONAL_STATE_ADMIN_MAINTENANCE is "ADMIN_MAINTENANCE", with the inner underscore
 * kept.
 */
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Internal.CloudServices.WsBroker.Common
{
    /// <summary>
    /// Members carry no explicit values, so each numeric value comes from declaration order, from 0
    /// for UNDEFINED to 18 for UNAVAILABLE, with AVAILABLE at 2 and STOPPED at 15. Inserting or
    /// reordering members shifts every later value.
    /// </summary>
    internal enum WsBrokerOperationState
    {
        /// <summary>
        /// Zero, so a state string that matches no description comes back as this member.
        /// </summary>
        [Display(Description = "UNDEFINED")]
        WORKSPACE_OPERATIONAL_STATE_UNDEFINED,
        [Display(Description = "PENDING")]
        WORKSPACE_OPERATIONAL_STATE_PENDING,
        [Display(Description = "AVAILABLE")]
        WORKSPACE_OPERATIONAL_STATE_AVAILABLE,
        [Display(Description = "IMPAIRED")]
        WORKSPACE_OPERATIONAL_STATE_IMPAIRED,
        [Display(Description = "UNHEALTHY")]
        WORKSPACE_OPERATIONAL_STATE_UNHEALTHY,
        [Display(Description = "REBOOTING")]
        WORKSPACE_OPERATIONAL_STATE_REBOOTING,
        [Display(Description = "STARTING")]
        WORKSPACE_OPERATIONAL_STATE_STARTING,
        [Display(Description = "REBUILDING")]
        WORKSPACE_OPERATIONAL_STATE_REBUILDING,
        [Display(Description = "MAINTENANCE")]
        WORKSPACE_OPERATIONAL_STATE_MAINTENANCE,
        [Display(Description = "ADMIN_MAINTENANCE")]
        WORKSPACE_OPERATIONAL_STATE_ADMIN_MAINTENANCE,
        [Display(Description = "TERMINATING")]
        WORKSPACE_OPERATIONAL_STATE_TERMINATING,
        [Display(Description = "TERMINATED")]
        WORKSPACE_OPERATIONAL_STATE_TERMINATED,
        [Display(Description = "SUSPENDED")]
        WORKSPACE_OPERATIONAL_STATE_SUSPENDED,
        [Display(Description = "UPDATING")]
        WORKSPACE_OPERATIONAL_STATE_UPDATING,
        [Display(Description = "STOPPING")]
        WORKSPACE_OPERATIONAL_STATE_STOPPING,
        [Display(Description = "STOPPED")]
        WORKSPACE_OPERATIONAL_STATE_STOPPED,
        [Display(Description = "ERROR")]
        WORKSPACE_OPERATIONAL_STATE_ERROR,
        [Display(Description = "UNKNOWN")]
        WORKSPACE_OPERATIONAL_STATE_UNKNOWN,
        [Display(Description = "UNAVAILABLE")]
        WORKSPACE_OPERATIONAL_STATE_UNAVAILABLE,
    }
}
