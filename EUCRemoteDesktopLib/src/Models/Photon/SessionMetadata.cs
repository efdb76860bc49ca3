/*
 * Describes a session's agent and DCV versions, instance type, 2K resolution support and domain
 * join flag, and serializes itself to JSON for logs.
 */
using EUCRemoteDesktopLib.Internal.Utils;

namespace EUCRemoteDesktopLib.Models.Photon
{
    public class SessionMetadata
    {
        public string PhotonAgentVersion {get; set;} = null!;
        public string Ec2InstanceType { get; set; } = null!;
        public bool Is2KResolutionSupported { get; set; }
        public bool DomainJoin { get; set; }
        public string DcvVersion { get; set; } = null!;

        public string ToLoggableString()
        {
            try
            {
                return JsonConvert.Serialize(this);
            }
            catch (Exception)
            {
                // Serialization errors are caught and this placeholder is returned instead.
                return $"<{nameof(SessionMetadata)}.ToString Failed>";
            }
        }
    }
}
