/*
 * Holds one monitor's entry on the monitor canvas: a description, wrapped monitor and number fixed
 * by the constructor, plus selected and enabled flags that raise PropertyChanged only when their
 * value really changes, so bindings refresh without redundant notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WorkSpacesClient.Windows.WindowManager
{
    /// <summary>
    /// Represents a monitor item on the MonitorCanvas.
    /// </summary>
    public class MonitorCanvasItem : INotifyPropertyChanged
    {
        public string Description { get; private set; }
        public MonitorWrapper Monitor { get; private set; }
        public int Number { get; private set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Assigning the current value again is a no-op and raises no event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        public MonitorCanvasItem(string description, MonitorWrapper monitor, int number)
        {
            Description = description;
            Monitor = monitor;
            Number = number;
            // Writes the backing fields directly, so a new item starts enabled and unselected
            // without raising PropertyChanged.
            _isEnabled = true;
            _isSelected = false;
        }
    }
}
