namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;

/// <summary>
/// Default <see cref="IAppDataPaths"/>. Wraps the application data folder path.
/// </summary>
internal sealed class AppDataPaths : IAppDataPaths
{
    /// <summary>
    /// Holds the folder path as given, with no check, normalisation or directory creation.
    /// </summary>
    public AppDataPaths(string appDataFolder)
    {
        AppDataFolder = appDataFolder;
    }

    public string AppDataFolder { get; }
}
