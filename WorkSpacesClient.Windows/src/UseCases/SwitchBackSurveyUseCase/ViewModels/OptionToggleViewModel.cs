/*
 * A single selectable option of a multi-select question. Whenever its IsSelected value actually
 * changes, it raises its own change notification and then tells the owning QuestionViewModel to
 * rebuild the question's list of selected values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase.ViewModels
{
    public sealed class OptionToggleViewModel : INotifyPropertyChanged
    {
        private readonly QuestionViewModel _parent;
        public string Label { get; }
        public string Value { get; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the same value again does nothing, so the parent is not asked to
                // rebuild.
                if (_isSelected == value) return;
                _isSelected = value;
                OnPropertyChanged();
                // The parent is called after this option's field is updated, so the rebuild
                // already sees the new selection; the parent must not be null.
                _parent.OnOptionToggled();
            }
        }

        public OptionToggleViewModel(string label, string value, QuestionViewModel parent)
        {
            Label = label;
            Value = value;
            _parent = parent;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
