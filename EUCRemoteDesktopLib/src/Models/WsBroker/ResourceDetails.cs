/*
 * Holds descriptive workspace fields, all as strings, including volume sizes, IP addresses,
 * running mode and creation time.
 */
namespace EUCRemoteDesktopLib.Models.WsBroker
{
    /// <summary>
    /// Additional workspace details returned from getResource
    /// </summary>
    public class ResourceDetails
    {
        /// <summary>
        /// StreamableResource copies this into its ResourceName.
        /// </summary>
        public string WorkSpaceName { get; set; }
        public string ComputeType { get; set; }
        public string IpAddress { get; set; }
        public string Ipv6Address { get; set; }
        public string RootVolumeSizeInGiB { get; set; }
        public string UserVolumeSizeInGiB { get; set; }
        public string RunningMode { get; set; }
        /// <summary>
        /// StreamableResource splits this on commas into its PendingActions and treats null or
        /// whitespace as none.
        /// </summary>
        public string PendingActions { get; set; }
        public string CreationTime { get; set; }
        public string WorkSpaceOperatingSystemType { get; set; }
        public string WorkSpaceOperatingSystemName { get; set; }
    }
}
