using EUCRemoteDesktopLib.Internal.Utils;

namespace EUCRemoteDesktopLib.Models.Requests
{
    /// <summary>
    /// This class does not derive from RequestBase. At least one endpoint, a positive port and a
    /// positive timeout are required.
    /// </summary>
    public class HealthCheckUdpRequest
    {
        /// <summary>
        /// List of endpoints to connect to as Malachite might provide multiple endpoints.
        /// </summary>
        public List<GenericEndpoint> Endpoints { get; set; } = [];

        /// <summary>
        /// Port if one was not provided in the Endpoint URL.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Timeout in milliseconds per-connection, before we move to the next endpoint
        /// in the list.
        /// </summary>
        public int TimeoutMillis { get; set; } = 5000;

        public void Validate()
        {
            // The null check must come before the Count check. The signed fields reject both zero
            // and negative values.
            ThrowIf.Argument.IsNull(Endpoints, nameof(Endpoints));
            ThrowIf.Argument.IsFalse(Endpoints.Count > 0, "Endpoints must not be empty");
            ThrowIf.Argument.IsFalse(Port > 0, "Port must be greater than zero");
            ThrowIf.Argument.IsFalse(TimeoutMillis > 0, "TimeoutMillis must be greater than zero");
        }
    }
}
