using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// View-model for a single toggleable option inside a <see cref="QuestionViewModel"/>'s
    /// <see cref="QuestionViewModel.Options"/>. The same template binds to either an
    /// exclusive <see cref="System.Windows.Controls.RadioButton"/> or an independent
    /// <see cref="System.Windows.Controls.CheckBox"/> depending on
    /// the parent question's response type.
    /// </summary>
    public sealed class OptionToggleViewModel : INotifyPropertyChanged
    {
        private readonly bool _isRadio;
        private readonly QuestionViewModel _parent;
        private bool _isSelected;

        public string Label { get; }

        public string Value { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // Every user toggle reports to the parent, including un-checking; the parent
                // recomputes the answer from all options.
                _parent.OnOptionToggled(this, _isRadio);
            }
        }

        /// <summary>
        /// Sets the selected state without triggering <see cref="QuestionViewModel.OnOptionToggled"/>.
        /// Used when sibling toggles need to clear themselves after a radio click.
        /// </summary>
        internal void SetSelectedSilently(bool value)
        {
            // Exists so clearing siblings does not call back into OnOptionToggled, which would
            // recurse through the radio-clear loop.
            if (_isSelected == value)
            {
                return;
            }
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }

        public OptionToggleViewModel(string label, string value, bool isRadio, QuestionViewModel parent)
        {
            Label = label;
            Value = value;
            _isRadio = isRadio;
            _parent = parent;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
