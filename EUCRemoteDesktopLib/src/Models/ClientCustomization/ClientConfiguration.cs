/*
 * Holds client settings as nullable strings, so even on/off switches arrive as text.
 */
namespace EUCRemoteDesktopLib.Models.ClientCustomization
{
    using System.Text.Json.Serialization;

    public class ClientConfiguration
    {
        public string? ReconnectEnabled { get; set; }

        public string? LogUploadEnabled { get; set; }

        public string? ClientExperiencePolicy { get; set; }
    }
}
