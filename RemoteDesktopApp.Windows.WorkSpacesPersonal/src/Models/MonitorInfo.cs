/*
 * Describes one display for a monitor-picker view: init-only layout, resolution and global bounds,
 * plus two observable flags the UI can change. Setting IsSelected also raises a change
 * notification for IsClickable, so bindings on IsClickable re-evaluate even though its value is
 * stored separately.
 */
using System.Globalization;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models
{
    public class MonitorInfo : ObservableObject
    {
        private bool _isSelected;

        public int DisplayIndex { get; init; }
        public string DeviceId { get; init; } = "";
        public bool IsPrimary { get; init; }
        public string Resolution { get; init; } = "";
        public double OffsetX { get; init; }
        public double OffsetY { get; init; }
        public double BoxWidth { get; init; } = 80;
        public double BoxHeight { get; init; } = 56;
        /// <summary>
        /// Rebuilt on each read from the current localized format string, with DisplayIndex as its
        /// format argument.
        /// </summary>
        public string AutomationName => string.Format(CultureInfo.CurrentCulture, LocalizationManager.Instance.GetString("DISPLAY_MONITOR_AUTOMATION_NAME"), DisplayIndex);

        // Global display coordinates
        public int BoundsX { get; init; }
        public int BoundsY { get; init; }
        public int BoundsWidth { get; init; }
        public int BoundsHeight { get; init; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // SetProperty returns false when the value is unchanged, so assigning the same
                // value again raises no notifications.
                if (SetProperty(ref _isSelected, value))
                {
                    OnPropertyChanged(nameof(IsClickable));
                }
            }
        }

        private bool _isClickable = true;
        public bool IsClickable
        {
            get => _isClickable;
            set => SetProperty(ref _isClickable, value);
        }
    }
}
