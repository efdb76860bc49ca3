/*
 * Internet connectivity check request naming an indicator URL and a timeout; both are required,
 * and the timeout defaults to 5000 ms.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public class HealthCheckInternetRequest : RequestBase
    {
        /// <summary>
        /// URL that indicates internet connectivity.
        /// </summary>
        public string InternetIndicatorUrl { get; set; } = string.Empty;

        /// <summary>
        /// Timeout in milliseconds for the HTTP request.
        /// </summary>
        public uint TimeoutMillis { get; set; } = 5000;

        public override void Validate()
        {
            base.Validate();
            // The empty default fails here, so callers must set the URL before validating.
            ThrowIf.Argument.IsNullOrWhitespace(InternetIndicatorUrl, nameof(InternetIndicatorUrl));
            ThrowIf.Argument.IsFalse(TimeoutMillis != 0, "TimeoutMillis must be greater than zero");
        }

        public override Dictionary<string, string> GetLogParams()
        {
            var parameters = new Dictionary<string, string>(base.GetLogParams());

            // Only log the host from the URL for privacy
            try
            {
                // A relative or malformed URL throws here and is logged as "(parse error)"; for an
                // absolute URL only its host is logged, never its path or query.
                var uri = new Uri(InternetIndicatorUrl);
                parameters.Add("InternetIndicatorHost", uri.Host);
            }
            catch
            {
                parameters.Add("InternetIndicatorHost", "(parse error)");
            }

            // Added after the host entry, so it is logged even when the URL cannot be parsed.
            parameters.Add(nameof(TimeoutMillis), TimeoutMillis.ToString());
            return parameters;
        }
    }
}
