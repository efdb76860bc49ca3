namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

/// <summary>
/// Sign-in page timing.
/// </summary>
public static class AuthenticationConstants
{
    /// <summary>
    /// How often the auth page refresh monitor checks the page's age.
    /// </summary>
    public static readonly TimeSpan AuthPageRefreshPollInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Age after which a loaded sign-in page is refreshed.
    /// </summary>
    public static readonly TimeSpan AuthPageRefreshInterval = TimeSpan.FromMinutes(10);
}
