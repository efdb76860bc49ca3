using System.Windows;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices
{
    /// <summary>
    /// Reads and writes the user's launcher UI preference (classic vs. the UI_2026 redesign).
    /// </summary>
    public interface ILauncherPreferenceService
    {
        /// <summary>
        /// Whether the user has opted into the new UI.
        /// </summary>
        bool GetUseNewUI();

        /// <summary>
        /// Reads the persisted <c>UseNewUI</c> preference without materializing a default.
        /// </summary>
        /// <returns><c>true</c> with <paramref name="useNewUi"/> set if a preference exists; otherwise <c>false</c>.</returns>
        bool TryGetUseNewUI(out bool useNewUi);

        /// <summary>
        /// Persists the preference and returns whether it was saved.
        /// </summary>
        bool SetUseNewUI(bool value);
    }
}
