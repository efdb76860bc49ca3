/*
 * Storage connector kinds with implicit values 0 through 2.
 */
namespace EUCRemoteDesktopLib.Models.Responses;

public enum StorageConnectorType
{
    HOMEFOLDERS,
    GOOGLE_DRIVE,
    ONE_DRIVE
}
