/*
 * Running modes whose Display descriptions are AlwaysOn and AutoStop.
 */
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models;

public enum RunningMode
{
    [Display(Description = "AlwaysOn")] ALWAYS_ON,
    [Display(Description = "AutoStop")] AUTO_STOP
}
