using System.Text.Json;
using System.Text.Json.Serialization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.Entities
{
    /// <summary>
    /// Mirrors the classic client's UserSettings.json in its local data folder.
    /// </summary>
    public class ClassicUserSettingsPersistenceEntity
    {
        public ClassicRegistrationCodePersistenceEntity? CurrentRegistration { get; set; }

        public string? Locale { get; set; }

        /// <summary>
        /// Defaults to true when the classic file omits the key.
        /// </summary>
        public bool SaveRegistrationList { get; set; } = true;

        /// <summary>
        /// Captures keys in the classic file that this type does not map.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JsonElement>? AdditionalData { get; set; }
    }
}
