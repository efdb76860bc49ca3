namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public enum UrlScheme
    {
        /// <summary>
        /// Passed to IUrlLauncherService.TryOpenUrl to restrict which schemes open.
        /// </summary>
        Https,
        Http,
        Mailto,
        /// <summary>Any scheme the URL carries.</summary>
        Any,
    }
}
