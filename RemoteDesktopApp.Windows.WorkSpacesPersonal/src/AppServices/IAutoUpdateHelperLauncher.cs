/*
 * Contract for launching an auto-update helper on per-user installs.
 */
using Amazon.CalmeNix;
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface IAutoUpdateHelperLauncher
    {
        void LaunchIfPerUserInstall();
    }
}
