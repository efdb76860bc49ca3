namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages
{
    /// <summary>
    /// Typed identifier for every health-check signal.
    /// </summary>
    public enum HealthCheckName
    {
        /// <summary>
        /// One member per signal; add here when a new check is added.
        /// </summary>
        OsNetwork,
        Internet,
        Broker,
        Tcp,
        Udp,
        Latency,
    }
}
