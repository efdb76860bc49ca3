/*
 * Four authentication page kinds; WarpDrive, the first member, is the default value.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

public enum AuthPageType
{
    WarpDrive,
    UnifiedSignIn,
    SoftBlock,
    HardBlock
}
