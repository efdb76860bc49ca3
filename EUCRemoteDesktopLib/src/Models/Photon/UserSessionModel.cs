using EUCRemoteDesktopLib.Internal.Utils;

namespace EUCRemoteDesktopLib.Models.Photon
{
    /// <summary>
    /// Session response that contains credentials. Use ToLoggableString for logs.
    /// </summary>
    public class UserSessionModel
    {
        /// <summary>
        /// Whether the session owned by this caller that is returned was created by this request.
        /// </summary>
        public bool NewUserSession { get; set; }

        /// <summary>
        /// Information about connecting to the DCV Session.
        /// </summary>
        public ConnectionInformation? ConnectionInformation { get; set; }

        /// <summary>
        /// S3 access overrides for this session.
        /// </summary>
        public S3AccessInformation HomeFolderAccessInformation { get; set; } = null!;

        /// <summary>
        /// Session's remaining time in Seconds.
        /// </summary>
        public int SessionRemainingTime { get; set; }

        /// <summary>
        /// The polling information for the stack 
        /// </summary>
        public PollingInformation OnDemandPollingInformation { get; set; } = null!;

        public string? InstanceStatus { get; set; }

        /// <summary>
        /// Metadata about a session.
        /// </summary>
        public SessionMetadata Metadata { get; set; } = null!;

        public List<UserSetting>? UserSettings { get; set; }
        public string? CapacityType { get; set; }
        public string? PlatformType { get; set; }
        public string? FleetType { get; set; }
        public bool ApplicationSettingsEnabled { get; set; }
        public List<RegionalSetting>? RegionalSettings { get; set; }
        public string? QuicEndpoint { get; set; }
        public string? PreferredProtocol { get; set; } = null!;
        public InboundEncryptionContext? SessionEncryptionContext { get; set; }

        /// <summary>
        /// Only populated for directory join enabled Hosted Applications.
        /// </summary>
        public InstanceDirectoryDetails? InstanceDirectoryDetails { get; set; }

        /// <summary>
        /// Extended DCV endpoints for multi-endpoint support.
        /// </summary>
        public List<ExtendedDcvEndpoint>? ExtendedDcvEndpoints { get; set; }

        public string ToLoggableString()
        {
            try
            {
                // Works on a JSON round-trip copy so that removing credentials never changes the
                // live session.
                UserSessionModel cloned = JsonConvert.Deserialize<UserSessionModel>(JsonConvert.Serialize(this))!;

                // The whole home folder object is replaced with an empty one, which drops the
                // bucket, the prefix and the temporary credentials.
                cloned.HomeFolderAccessInformation = new S3AccessInformation();
                if (cloned.ConnectionInformation != null)
                {
                    // Blanks the DCV token, and only when connection information is present.
                    cloned.ConnectionInformation.DcvConnectionAuthToken = "";
                }

                if (cloned.ExtendedDcvEndpoints != null)
                {
                    // Every endpoint gets a blank gateway token and a blank auth token inside
                    // AdditionalEndpointAttributes.
                    foreach (var endpoint in cloned.ExtendedDcvEndpoints)
                    {
                        endpoint.GatewayAuthToken = "";
                        endpoint.AdditionalEndpointAttributes?.AuthToken = "";
                    }
                }

                cloned.SessionEncryptionContext?.InlineKey = "";

                return JsonConvert.Serialize(cloned);
            }
            catch (Exception)
            {
                // Any failure gives a fixed marker, so a malformed session never breaks logging.
                return $"<{nameof(UserSessionModel)}.ToString Failed>";
            }
        }
    }
}
