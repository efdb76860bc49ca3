/*
 * Seeds the new client's locale from the classic settings file, once, at first run.
 * MigrateIfNeededAsync passes through four checks in turn: marker file, classic read, blank
 * locale, supported-language lookup. Any check that fails ends the method without touching
 * settings. Only when all four pass does it change the in-memory setting and save it.
 */
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration.Entities;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using System.IO;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.FirstRunExperience.Migration
{
    /// <summary>
    /// Imports the classic launcher's saved locale into the new client at first run after install.
    /// Marker-file gated — if the new client already has a settings file the user has chosen a
    /// language there, so classic always loses; if no classic settings exist either, the copy
    /// silently no-ops.
    /// </summary>
    public class SettingsMigrator : ISettingsMigrator
    {
        private readonly ISingularityFileReader _classicReader;
        private readonly ISettingsService _settingsService;
        private readonly Amazon.CalmeNix.ILogger _logger;
        private readonly string _destinationFolder;

        /// <summary>
        /// Uses the same LocalApplicationData folder that SingularityFileReader reads classic files
        /// from, so the marker file sits beside them.
        /// </summary>
        public SettingsMigrator(ISingularityFileReader classicReader, ISettingsService settingsService, Amazon.CalmeNix.ILogger logger)
            : this(classicReader, settingsService, logger, GetDefaultDestinationFolder())
        {
        }

        /// <summary>
        /// Lets a different folder be supplied. The guards reject null dependencies and a blank
        /// folder before any state is stored.
        /// </summary>
        internal SettingsMigrator(ISingularityFileReader classicReader, ISettingsService settingsService, Amazon.CalmeNix.ILogger logger, string destinationFolder)
        {
            ThrowIf.Argument.IsNull(classicReader, nameof(classicReader));
            ThrowIf.Argument.IsNull(settingsService, nameof(settingsService));
            ThrowIf.Argument.IsNull(logger, nameof(logger));
            ThrowIf.Argument.IsNullOrWhitespace(destinationFolder, nameof(destinationFolder));
            _classicReader = classicReader;
            _settingsService = settingsService;
            _logger = logger;
            _destinationFolder = destinationFolder;
        }

        public async Task MigrateIfNeededAsync()
        {
            // Only existence is tested. An empty or unreadable marker file still counts as already
            // configured and skips the import.
            if (File.Exists(Path.Combine(_destinationFolder, "UserSettings.WorkSpacesPersonal.json")))
            {
                return;
            }

            ClassicUserSettingsPersistenceEntity? classicSettings = null;
            // The reader already turns missing, unparseable and I/O-failed files into null. This
            // catch covers any other exception, so the import is skipped instead of stopping first
            // run.
            try
            {
                classicSettings = await _classicReader.ReadUserSettingsAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Error("[SettingsMigrator] Classic reader threw — skipping locale import: {Message}", ex.Message);
            }

            string? classicLocale = classicSettings?.Locale;

            // A null settings object, a null locale or a blank locale all end here.
            if (string.IsNullOrWhiteSpace(classicLocale))
            {
                _logger.Info("[SettingsMigrator] No classic locale to import.");
                return;
            }

            // Matching ignores case, and the list's own spelling is what gets stored. A classic
            // value differing only in case is therefore saved in canonical form.
            LanguageOption? supported = SupportedLanguages.All.FirstOrDefault(l =>
                string.Equals(l.Locale, classicLocale, StringComparison.OrdinalIgnoreCase));
            if (supported is null)
            {
                _logger.Warning("[SettingsMigrator] Classic locale '{Locale}' is not supported — keeping default.", classicLocale);
                return;
            }

            // Exceptions from SaveAsync are not caught here and reach the caller.
            _settingsService.Settings.Locale = supported.Locale;
            await _settingsService.SaveAsync().ConfigureAwait(false);
            _logger.Info("[SettingsMigrator] Imported classic locale '{Locale}'.", supported.Locale);
        }

        private static string GetDefaultDestinationFolder()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Amazon Web Services",
                "Amazon WorkSpaces");
        }
    }
}
