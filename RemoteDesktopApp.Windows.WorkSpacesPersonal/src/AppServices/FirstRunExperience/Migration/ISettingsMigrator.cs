namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration
{
    /// <summary>
    /// Imports the classic launcher's saved locale into the new client's own settings at
    /// first run after install.
    ///
    /// Marker-file gated: if the new client's UserSettings.WorkSpacesPersonal.json already
    /// exists, the user has already chosen a language inside the new client and classic loses.
    /// Otherwise the migrator reads the classic locale and seeds it — or silently no-ops if
    /// classic never persisted one.
    /// </summary>
    public interface ISettingsMigrator
    {
        /// <summary>
        /// Safe to call on every start; after the first save it returns at once.
        /// </summary>
        Task MigrateIfNeededAsync();
    }
}
