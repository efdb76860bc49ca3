using EUCRemoteDesktopLib.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    public interface ISettingsService
    {
        /// <summary>Active settings snapshot in memory.</summary>
        SettingsModel Settings { get; }

        /// <summary>
        /// Load settings from disk and replace the in-memory snapshot.
        /// </summary>
        Task LoadAsync();

        /// <summary>
        /// Persist the current in-memory snapshot.
        /// </summary>
        Task SaveAsync();

        /// <summary>
        /// Wait until all pending settings writes complete.
        /// </summary>
        Task FlushAsync();

        /// <summary>
        /// Returns proxy settings derived from the current settings.
        /// </summary>
        ProxySettings GetConnectionSettings();
    }
}
