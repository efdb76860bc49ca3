/*
 * Link state. LINKED is 0, so a default value reads as linked.
 */
namespace EUCRemoteDesktopLib.Models.Responses;

public enum AssociationStatus
{
    LINKED,
    NOT_LINKED
}
