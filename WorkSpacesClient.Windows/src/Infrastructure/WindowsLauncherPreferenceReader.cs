/*
 * Turns the launcher's LauncherPreference.json into a client-experience value. ReadUseNewUi finds
 * the file under local application data, rejects files that are oversized, blank, unparseable or
 * lack the UseNewUI field, and reports why through the outcome value. ReadCurrentExperience maps
 * true to "UI_2026", false to "CLASSIC", and every failure to null.
 */
using System;
using System.IO;
using Amazon.WorkSpaces.Client.Launcher;
using Newtonsoft.Json.Linq;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.UseCases.ClientExperiencePolicyUseCase;

namespace WorkSpacesClient.Windows.Infrastructure
{
    /// <summary>
    /// Reads the launcher's UseNewUI preference (LauncherPreference.json) and
    /// maps it to a client-experience value.
    /// </summary>
    public sealed class WindowsLauncherPreferenceReader : ILauncherPreferenceReader
    {
        internal const string UseNewUiPropertyName = "UseNewUI";

        public string ReadCurrentExperience()
        {
            // The outcome is not used here; every non-success path already returns a null bool.
            var useNewUi = ReadUseNewUi(out var outcome);

            if (!useNewUi.HasValue)
            {
                return null;
            }

            // For example, {"UseNewUI": true} gives "UI_2026" and {"UseNewUI": false} gives
            // "CLASSIC".
            return useNewUi.Value ? "UI_2026" : "CLASSIC";
        }

        /// <summary>
        /// Every return path, including the catch, assigns outcome, as an out parameter requires.
        /// </summary>
        internal bool? ReadUseNewUi(out LauncherPreferenceReadOutcome outcome)
        {
            try
            {
                // This is the same folder as WindowsAppConfig.AppDataFolder, built separately
                // here.
                var filePath = Path.Combine(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Amazon Web Services",
                        "Amazon WorkSpaces"),
                    "LauncherPreference.json");

                if (!File.Exists(filePath))
                {
                    outcome = LauncherPreferenceReadOutcome.FileMissing;
                    return null;
                }

                var fileInfo = new FileInfo(filePath);
                // The size check runs before the read, so a 5000-byte file is reported as Corrupt
                // without being loaded (the cap is 4096 bytes).
                if (fileInfo.Length > MaxPreferenceFileSizeBytes)
                {
                    Log.Warning("[ClientExperience] LauncherPreference.json exceeds {0} bytes ({1}); treating as corrupt.", MaxPreferenceFileSizeBytes, fileInfo.Length);
                    outcome = LauncherPreferenceReadOutcome.Corrupt;
                    return null;
                }

                var json = File.ReadAllText(filePath);
                // An empty or whitespace-only file counts as Corrupt and never reaches
                // JObject.Parse.
                if (string.IsNullOrWhiteSpace(json))
                {
                    outcome = LauncherPreferenceReadOutcome.Corrupt;
                    return null;
                }

                // Invalid JSON, or a root that is not an object such as an array, makes Parse
                // throw, and the catch below reports Corrupt.
                var jObject = JObject.Parse(json);
                var value = jObject[UseNewUiPropertyName];
                // An absent property and an explicit JSON null are both reported as FieldMissing.
                if (value == null || value.Type == JTokenType.Null)
                {
                    outcome = LauncherPreferenceReadOutcome.FieldMissing;
                    return null;
                }

                outcome = LauncherPreferenceReadOutcome.Success;
                // A value that cannot convert to bool throws and ends up as Corrupt in the catch.
                return value.Value<bool>();
            }
            catch (System.Exception e)
            {
                // Any exception, whether from I/O or from parsing, is logged by its message only
                // and mapped to Corrupt with a null result.
                Log.Warning("[ClientExperience] Failed to read LauncherPreference.json for experience resolution: {0}", e.Message);
                outcome = LauncherPreferenceReadOutcome.Corrupt;
                return null;
            }
        }

        // MaxPreferenceFileSizeBytes bounds how large an on-disk preference file we'll
        // deserialize. Without this cap, a corrupted or malicious file could
        // force unbounded memory allocation since JSON.NET loads the whole
        // JSON tree before extracting the field we need.
        internal const int MaxPreferenceFileSizeBytes = 4096;
    }
}
