/*
 * One key and value pair of an outbound encryption key context.
 */
namespace EUCRemoteDesktopLib.Models.Photon
{
    public class KeyContextEntry
    {
        public string Key { get; set; } = null!;
        public string Value { get; set; } = null!;
    }
}
