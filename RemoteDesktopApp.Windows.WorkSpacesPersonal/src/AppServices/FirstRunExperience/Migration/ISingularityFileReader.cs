using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.Entities;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration
{
    /// <summary>
    /// Reads persisted JSON settings/registration files from the classic
    /// client's data folder (%LOCALAPPDATA%\Amazon Web Services\Amazon WorkSpaces,
    /// where the classic launcher wrote RegistrationList.json and UserSettings.json).
    ///
    /// Missing or unparseable files are reported as null ("nothing to migrate") so
    /// callers can fall back to defaults.
    /// </summary>
    public interface ISingularityFileReader
    {
        /// <summary>
        /// Null means nothing to migrate, whatever the cause.
        /// </summary>
        Task<List<ClassicRegistrationCodePersistenceEntity>?> ReadRegistrationListAsync();

        Task<ClassicUserSettingsPersistenceEntity?> ReadUserSettingsAsync();
    }
}
