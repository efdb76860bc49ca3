using System;
using System.Linq;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views.Preferences
{
    /// <summary>
    /// Keeps one Settings window across the pre-session and in-session openers, on top of
    /// <see cref="SharedWindowTracker"/>.
    /// </summary>
    internal sealed class SettingsWindowTracker
    {
        public static SettingsWindowTracker Instance { get; } = new SettingsWindowTracker();

        private SettingsWindowTracker()
        {
        }

        public void Register(SettingsWindow window) => SharedWindowTracker.Instance.Register(window);

        public SettingsWindow? GetOpenWindow() => SharedWindowTracker.Instance.GetOpenWindow<SettingsWindow>();

        /// <summary>
        /// Activates the open Settings window, switched to the section whose AutomationKey is
        /// <paramref name="section"/> when one matches. False when no Settings window is open.
        /// </summary>
        public bool TryActivateExisting(string? section)
        {
            var window = GetOpenWindow();
            if (window == null)
                return false;

            if (!string.IsNullOrEmpty(section) && window.DataContext is SettingsWindowViewModel vm)
            {
                var target = vm.Sections.FirstOrDefault(s => string.Equals(s.AutomationKey, section, StringComparison.Ordinal));
                if (target != null)
                    vm.SelectSectionSilently(target);
            }

            return SharedWindowTracker.Instance.TryActivateExisting<SettingsWindow>();
        }
    }
}
