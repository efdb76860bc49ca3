using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// One star of a <see cref="QuestionViewModel"/>'s rating row. <see cref="IsFilled"/> follows the
    /// committed rating, <see cref="IsPreview"/> the hovered one.
    /// </summary>
    public sealed class StarViewModel : INotifyPropertyChanged
    {
        private bool _isFilled;
        private bool _isPreview;

        /// <summary>1-based position, passed to <see cref="QuestionViewModel.SetStarCommand"/> on click.</summary>
        public int Index { get; }

        public bool IsFilled
        {
            get => _isFilled;
            set
            {
                if (_isFilled == value)
                {
                    return;
                }
                _isFilled = value;
                OnPropertyChanged();
            }
        }

        public bool IsPreview
        {
            get => _isPreview;
            set
            {
                if (_isPreview == value)
                {
                    return;
                }
                _isPreview = value;
                OnPropertyChanged();
            }
        }

        public StarViewModel(int index)
        {
            Index = index;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
