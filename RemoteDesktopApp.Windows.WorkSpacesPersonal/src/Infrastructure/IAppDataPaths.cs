/*
 * Supplies the application data folder path as a single string property.
 */
namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

public interface IAppDataPaths
{
    string AppDataFolder { get; }
}
