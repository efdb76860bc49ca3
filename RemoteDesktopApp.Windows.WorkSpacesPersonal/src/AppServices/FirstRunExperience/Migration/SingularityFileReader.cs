/*
 * Loads the classic client's JSON files into migration entities. A missing file returns null
 * silently. JSON, I/O and access errors are logged as warnings and also return null. Other
 * exception types propagate; SettingsMigrator catches those around its call. Both public readers
 * route through one generic helper that builds the path from the configured folder.
 */
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration
{
    /// <summary>
    /// Reads persisted JSON files from the classic client's data folder
    /// (%LOCALAPPDATA%\Amazon Web Services\Amazon WorkSpaces).
    ///
    /// Missing classic files just mean "nothing to migrate"; parse and I/O problems are
    /// logged and surfaced as a null result so callers fall back to their fresh
    /// defaults instead of blocking first run.
    /// </summary>
    public class SingularityFileReader : ISingularityFileReader
    {
        /// <summary>
        /// Case-insensitive property names let the classic file's key casing bind to these entity
        /// properties. IncludeFields also lets public fields bind.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// The folder both file names are combined with. It is fixed at construction and checked
        /// for blank text there.
        /// </summary>
        private readonly string _classicFolder;
        private readonly Amazon.CalmeNix.ILogger _logger;

        public SingularityFileReader(Amazon.CalmeNix.ILogger logger)
            : this(logger, GetDefaultClassicFolder())
        {
        }

        /// <summary>
        /// Rejects a null logger or a blank folder before any state is stored.
        /// </summary>
        internal SingularityFileReader(Amazon.CalmeNix.ILogger logger, string classicFolder)
        {
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNullOrWhitespace(classicFolder, nameof(classicFolder));
            _logger = logger;
            _classicFolder = classicFolder;
        }

        /// <summary>
        /// Null means no file or an unreadable one; an empty JSON array gives an empty list.
        /// </summary>
        public Task<List<ClassicRegistrationCodePersistenceEntity>?> ReadRegistrationListAsync()
        {
            return ReadJsonAsync<List<ClassicRegistrationCodePersistenceEntity>>("RegistrationList.json");
        }

        public Task<ClassicUserSettingsPersistenceEntity?> ReadUserSettingsAsync()
        {
            return ReadJsonAsync<ClassicUserSettingsPersistenceEntity>("UserSettings.json");
        }

        private async Task<T?> ReadJsonAsync<T>(string fileName) where T : class
        {
            string path = Path.Combine(_classicFolder, fileName);
            // Absence is not logged, since it just means there is nothing to migrate.
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                string json = await File.ReadAllTextAsync(path).ConfigureAwait(false);
                // A file containing the literal null returns null. An empty or malformed file
                // throws JsonException and is caught below.
                return JsonSerializer.Deserialize<T>(json, JsonOptions);
            }
            catch (JsonException ex)
            {
                _logger.Warning("[SingularityFileReader] {FileName} failed to deserialize: {Message}", fileName, ex.Message);
                return null;
            }
            catch (IOException ex)
            {
                // Covers I/O failures such as the file being locked or removed between the
                // existence check and the read.
                _logger.Warning("[SingularityFileReader] {FileName} I/O error — empty migration accepted: {Message}", fileName, ex.Message);
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                // Covers the file or folder being unreadable for the current user.
                _logger.Warning("[SingularityFileReader] {FileName} access denied — empty migration accepted: {Message}", fileName, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Must match SettingsMigrator's default folder for the marker check and the classic files
        /// to share one location.
        /// </summary>
        private static string GetDefaultClassicFolder()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Amazon Web Services",
                "Amazon WorkSpaces");
        }
    }
}
