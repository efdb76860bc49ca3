/*
 * Supplies app-wide settings on Windows. Version, release date and update URL come from the
 * appSettings section of the application config; the other values are fixed, or are paths under
 * the user's local application data folder.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;
using System.Configuration;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using WorkSpacesClient.Common.Infrastructure;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public class WindowsAppConfig : IAppConfig
    {
        public const string UPDATE_URL_KEY = "UpdateUrl";
        private const string VERSION_KEY = "ProductVersion";
        private const string RELEASE_DATE_KEY = "ReleaseDate";
        private const string WorkSpaces = "workspaces";

        /// <summary>
        /// A missing key yields the text "Not found" rather than null, and the release date below
        /// works the same way. UpdateUrl has no fallback and can be null.
        /// </summary>
        public string ProductVersion => ConfigurationManager.AppSettings[VERSION_KEY] ?? "Not found";

        public string ClientReleaseDate => ConfigurationManager.AppSettings[RELEASE_DATE_KEY] ?? "Not found";

        public string UpdateUrl => ConfigurationManager.AppSettings[UPDATE_URL_KEY];

        public bool IsAllUserContext => false;

        public string ProcessName => WorkSpaces;

        public string PlatformAppName => "Windows";

        /// <summary>
        /// The trailing separator lets callers append a file name directly; LogFolder builds on
        /// this path with Path.Combine.
        /// </summary>
        public string AppDataFolder => $@"{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Amazon Web Services", "Amazon WorkSpaces")}{Path.DirectorySeparatorChar}";

        public string LogFolder => Path.Combine(AppDataFolder, "logs");
    }
}
