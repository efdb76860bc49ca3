namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// Retry intervals are in milliseconds, and the wait times are in seconds.
    /// </summary>
    public class PollingInformation
    {
        /// <summary>
        /// Amount of time to wait between retries.
        /// </summary>
        public long NextRetryIntervalInMillis { get; set; }

        /// <summary>
        /// Approximate amount of time to wait before the instance gets claimed.
        /// </summary>
        public long ApproximateWaitTimeInSeconds { get; set; }

        /// <summary>
        /// Total amount of time to wait.
        /// </summary>
        public long TotalWaitTimeInSeconds { get; set; }
    }
}
