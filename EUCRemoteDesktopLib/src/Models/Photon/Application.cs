/*
 * Describes one catalog application: its identifiers and ARNs, display text, icon location and
 * URL, launch details, instance families and platforms, and whether it is enabled.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class Application
    {
        public string AppArn { get; set; } = null!;
        public string AppId { get; set; } = null!;
        public string AppSourceArn { get; set; } = null!;
        /// <summary>
        /// Nullable, so a missing creation time stays null rather than becoming zero.
        /// </summary>
        public long? CreatedTime { get; set; }
        public string? Description { get; set; }
        public string DisplayName { get; set; } = null!;
        public LocationDetails IconLocation { get; set; } = null!;
        public List<string> InstanceFamilies { get; set; } = null!;
        public ExecutableDetails LaunchDetails { get; set; } = null!;
        public string Name { get; set; } = null!;
        public string Namespace { get; set; } = null!;
        public string OwnerAccountId { get; set; } = null!;
        public List<string> Platforms { get; set; } = null!;
        public string IconURL { get; set; } = null!;
        public bool Enabled { get; set; }
    }
}
