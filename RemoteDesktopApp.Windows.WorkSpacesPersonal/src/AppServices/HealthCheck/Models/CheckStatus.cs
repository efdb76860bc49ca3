namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models
{
    /// <summary>
    /// Tri-state check outcome.
    /// <see cref="Unavailable"/> means the check could not be performed - distinct from
    /// <see cref="Unhealthy"/>, which means the check ran and failed.
    /// </summary>
    public enum CheckStatus
    {
        Healthy,
        Unhealthy,
        /// <summary>
        /// Use Unavailable, not Unhealthy, when a check could not run.
        /// </summary>
        Unavailable,
    }
}
