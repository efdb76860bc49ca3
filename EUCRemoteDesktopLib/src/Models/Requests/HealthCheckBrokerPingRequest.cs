/*
 * Broker ping health check with a per-request timeout in milliseconds, 5000 by default.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class HealthCheckBrokerPingRequest : RequestBase
    {
        /// <summary>
        /// Timeout in milliseconds for the Ping request.
        /// </summary>
        public uint TimeoutMillis { get; set; } = 5000;

        public override void Validate()
        {
            base.Validate();
            // The property is unsigned, so zero is the only value this check rejects.
            ThrowIf.Argument.IsFalse(TimeoutMillis != 0, "TimeoutMillis must be greater than zero");
        }

        public override Dictionary<string, string> GetLogParams()
        {
            // The timeout is added to the base log parameters as a decimal string.
            return new Dictionary<string, string>(base.GetLogParams())
            {
                { nameof(TimeoutMillis), TimeoutMillis.ToString() }
            };
        }
    }
}
