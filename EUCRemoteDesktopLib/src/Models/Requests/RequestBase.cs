/*
 * Common base of the requests: it holds the client version, endpoint list, client ID, platform
 * version and proxy settings, validates them, and builds the dictionary of log parameters that
 * ToString joins. Subclasses extend Validate and GetLogParams by calling the base first and then
 * adding their own checks and entries.
 */
using EUCRemoteDesktopLib.Internal.Utils;
using System.ComponentModel.DataAnnotations;

namespace EUCRemoteDesktopLib.Models.Requests
{
    public abstract class RequestBase
    {
        public string ClientVersion { get; set; } = null!;
        public List<GenericEndpoint> EndpointUrls { get; set; } = [];
        public string? ClientId { get; set; }
        public string? PlatformVersion { get; set; }
        /// <summary>
        /// Defaults to the system proxy, so a request built without proxy settings still passes
        /// validation.
        /// </summary>
        public ProxySettings ProxySettings { get; set; } = ProxySettings.SystemProxy;

        public virtual void Validate()
        {
            ThrowIf.Argument.IsNullOrWhitespace(ClientVersion, nameof(ClientVersion));
            ThrowIf.Argument.IsNull(EndpointUrls, nameof(EndpointUrls));
            ThrowIf.Argument.IsNull(ProxySettings, nameof(ProxySettings));

            // Runs after the null check on EndpointUrls, so reading Count here cannot hit a null
            // list.
            if (EndpointUrls.Count == 0)
            {
                throw new ValidationException("EndpointUrls is empty!");
            }
        }

        public virtual Dictionary<string, string> GetLogParams()
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add(nameof(ClientVersion), ClientVersion ?? "(null)");
            parameters.Add(nameof(ClientId), ClientId ?? "(null)");

            // Numbering starts at 1 and advances on both outcomes. Example: two endpoints where
            // the second has a bad URL give Endpoint[1] with host and type, and Endpoint[2] as
            // "(parse error)".
            int endpointIndex = 1;
            foreach(var endpoint in EndpointUrls)
            {
                try
                {
                    // Only the host and endpoint type are logged, never the full URL.
                    var uri = new Uri(endpoint.Url);
                    parameters.Add($"Endpoint[{endpointIndex++}]", $"(Host: {uri.Host}, Type: {endpoint.Type})");
                }
                catch
                {
                    parameters.Add($"Endpoint[{endpointIndex++}]", $"(parse error)");
                }
                
            }

            if (ProxySettings != null)
            {
                parameters.Add("Proxy", ProxySettings.ProxyType.ToString());
            }

            return parameters;
        }

        public override string ToString()
        {
            // Each entry becomes "Key: Value", for example "ClientId: (null)", and the entries are
            // joined with ", " in the order the dictionary returns them.
            var logEntries = from param in GetLogParams()
                            select $"{param.Key}: {param.Value}";

            return string.Join(", ", logEntries);
        }
    }
}
