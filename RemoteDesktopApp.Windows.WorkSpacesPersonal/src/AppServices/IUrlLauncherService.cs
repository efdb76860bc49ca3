namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    /// <summary>
    /// Launches external URIs through the shell (default browser / handler).
    /// </summary>
    public interface IUrlLauncherService
    {
        /// <summary>
        /// Validates <paramref name="url"/> has one of <paramref name="allowedSchemes"/>
        /// and asks the shell to open it.
        /// </summary>
        /// <returns>True if the URL matched a scheme and the shell was asked to open it;
        /// false otherwise.</returns>
        bool TryOpenUrl(string url, params UrlScheme[] allowedSchemes);
    }
}
