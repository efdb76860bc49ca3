namespace Amazon.CalmeNix.Metrics
{
    using System.Threading.Tasks;

    /// <summary>
    /// Returns true when the payload was accepted. False is logged as a rejection, and an exception
    /// is logged as a failure. Failed batches are not retried.
    /// </summary>
    public interface IMetricsTransport
    {
        /// <summary>
        /// Publishes a gzip-compressed metric payload with the given API version.
        /// Callers determine which version to send.
        /// </summary>
        Task<bool> PublishAsync(byte[] gzipPayload, int apiVersion);
    }
}
