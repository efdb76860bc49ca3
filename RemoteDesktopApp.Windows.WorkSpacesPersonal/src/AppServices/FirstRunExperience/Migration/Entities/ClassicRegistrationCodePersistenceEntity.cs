/*
 * Deserialization target for one row of the classic registration list. The three setting
 * properties start with defaults, and their setters ignore null. A JSON null for one of them
 * therefore keeps the default instead of leaving a null object behind.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore.Entities;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.Entities
{
    /// <summary>
    /// Mirrors the JSON shape of a row in the classic client's RegistrationList.json.
    /// Null values for the setting properties are ignored so their defaults survive.
    /// </summary>
    public class ClassicRegistrationCodePersistenceEntity
    {
        /// <summary>
        /// Starts as empty, so a row without this key still yields a non-null code.
        /// </summary>
        public string RegistrationCode { get; set; } = string.Empty;

        /// <summary>
        /// Region key as stored in the classic RegistrationList.json.
        /// </summary>
        public string RegionKey { get; set; } = string.Empty;

        public string? CustomDescription { get; set; }

        public string? OrgName { get; set; }

        public string? EncryptedUsername { get; set; }

        /// <summary>
        /// Default kept when the row has no RememberMeSetting or gives it as null.
        /// </summary>
        private DirectorySettingPersistenceEntity<bool> _rememberMeSetting = new DirectorySettingPersistenceEntity<bool>
        {
            AdminSetting = true,
            LocalSetting = false,
        };

        public DirectorySettingPersistenceEntity<bool> RememberMeSetting
        {
            get => _rememberMeSetting;
            set
            {
                // A non-null value replaces the whole object. Keys missing inside a present object
                // take the entity type's own defaults, not the values set above.
                if (value != null)
                {
                    _rememberMeSetting = value;
                }
            }
        }

        /// <summary>
        /// Default kept when the row has no LogLevelSetting or gives it as null.
        /// </summary>
        private DirectorySettingPersistenceEntity<int> _logLevelSetting = new DirectorySettingPersistenceEntity<int>
        {
            AdminSetting = true,
            LocalSetting = 2,
        };

        public DirectorySettingPersistenceEntity<int> LogLevelSetting
        {
            get => _logLevelSetting;
            set
            {
                if (value != null)
                {
                    _logLevelSetting = value;
                }
            }
        }

        /// <summary>
        /// Starts from the type's own constructor defaults; the setter below likewise ignores null.
        /// </summary>
        private AutoLogUploadPersistenceEntity _diagnosticUploadSetting = new AutoLogUploadPersistenceEntity();

        public AutoLogUploadPersistenceEntity DiagnosticUploadSetting
        {
            get => _diagnosticUploadSetting;
            set
            {
                if (value != null)
                {
                    _diagnosticUploadSetting = value;
                }
            }
        }
    }
}
