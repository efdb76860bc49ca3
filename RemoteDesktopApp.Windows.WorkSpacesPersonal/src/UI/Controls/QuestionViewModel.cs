using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// Per-question view-model for the question intake form. Wraps a parsed
    /// <see cref="Question"/> and exposes these accessors:
    /// <list type="bullet">
    ///   <item><see cref="StringValue"/> for the four single-value response variants
    ///         (<see cref="TextResponse"/>, <see cref="TextAreaResponse"/>,
    ///         <see cref="SelectResponse"/>, <see cref="RadioResponse"/>),</item>
    ///   <item><see cref="StringValues"/> for the two multi-selection variants
    ///         (<see cref="MultiSelectResponse"/>, <see cref="CheckBoxResponse"/>),</item>
    ///   <item><see cref="RatingValues"/> for the star rating,</item>
    ///   <item>no validation collection for <see cref="FileUploadResponse"/>.</item>
    /// </list>
    /// Required-field validation runs inline (no <c>INotifyDataErrorInfo</c> coupling);
    /// per-question error visibility is driven by transient flags
    /// (<see cref="MissingRequiredErrorVisible"/>, <see cref="OverLimitErrorVisible"/>) that the
    /// host <see cref="ApertureFormControl"/> flips at submit-time and clears as the answer
    /// becomes valid.
    /// </summary>
    public sealed class QuestionViewModel : INotifyPropertyChanged
    {
        private string? _stringValue;
        private bool _overLimitErrorVisible;
        private bool _missingRequiredErrorVisible;
        private int _focusRequestToken;
        private int _starRating;
        private readonly ILocalizationManager _localization;

        public Question Source { get; }

        public Response Response => Source.Response;

        public string Label { get; }

        /// <summary>Manifest-provided body copy that renders above the answer control.</summary>
        public string? Description => Source.QuestionDescription;

        /// <summary>Manifest-provided authoring guidance.</summary>
        public string? Hint => Source.QuestionHint;

        /// <summary>Manifest-provided placeholder text for text-style responses.</summary>
        public string? Placeholder => Source.QuestionPlaceholder;

        /// <summary>
        /// True when the bound response type is <see cref="RatingResponse"/> because the star
        /// renderer always represents an answer. Other response types are treated as optional
        /// and paint the localized <c>APERTURE_FIELD_OPTIONAL_SUFFIX</c> beside the label.
        /// </summary>
        public bool IsRequired => Source.Response is RatingResponse;

        public string OptionalSuffix { get; }

        /// <summary>
        /// Single string answer for <see cref="TextResponse"/> / <see cref="TextAreaResponse"/>
        /// (and the <see cref="SelectResponse"/>'s chosen value). Updated on each keystroke;
        /// <see cref="CharacterCount"/> updates simultaneously and the live counter is
        /// re-rendered on the same change notification.
        /// </summary>
        public string? StringValue
        {
            get => _stringValue;
            set
            {
                if (!SetProperty(ref _stringValue, value))
                {
                    return;
                }
                // These derived properties have no setters, so each change is announced by hand;
                // leaving one out leaves that binding stale.
                OnPropertyChanged(nameof(CharacterCount));
                OnPropertyChanged(nameof(CounterDisplayState));
                OnPropertyChanged(nameof(IsOverTextLimit));
                OnPropertyChanged(nameof(OverLimitErrorMessage));
                // Editing the text after a failed submit means the user is correcting their input;
                // hide the stale error until the next submit-time validation pass.
                if (_overLimitErrorVisible && !IsOverTextLimit)
                {
                    OverLimitErrorVisible = false;
                }
            }
        }

        /// <summary>Live character counter. Zero when no string value is bound.</summary>
        public int CharacterCount => StringValue?.Length ?? 0;

        /// <summary>
        /// Maximum permitted character count. Drawn from
        /// <see cref="TextAreaResponse.MaxLength"/>; falls back to a 1000-character
        /// cap when zero or less (manifest omitted the field).
        /// </summary>
        public int CharacterLimit
        {
            get
            {
                if (Source.Response is not TextAreaResponse ta)
                {
                    return 0;
                }
                // Only text areas get a limit, so single-line text never goes over. Example:
                // MaxLength 0 gives 1000; MaxLength 250 gives 250.
                return ta.MaxLength <= 0 ? 1000 : ta.MaxLength;
            }
        }

        /// <summary>True when <see cref="CharacterCount"/> exceeds <see cref="CharacterLimit"/>.</summary>
        public bool IsOverTextLimit => CharacterLimit > 0 && CharacterCount > CharacterLimit;

        /// <summary>
        /// Visual state for the live counter. Thresholds: under 90 % of limit is
        /// <see cref="CounterState.Normal"/>; at-or-above 90 % and at-or-below limit is
        /// <see cref="CounterState.Warning"/>; above limit is <see cref="CounterState.OverLimit"/>.
        /// </summary>
        public CounterState CounterDisplayState
        {
            get
            {
                int limit = CharacterLimit;
                // Non-text-area questions report limit 0 and always show Normal.
                if (limit <= 0)
                {
                    return CounterState.Normal;
                }
                int count = CharacterCount;
                if (count > limit)
                {
                    return CounterState.OverLimit;
                }
                // Integer division rounds the threshold down. Example: limit 1000 warns at 900;
                // limit 15 warns at 13 (135/10).
                if (count >= (limit * 9) / 10)
                {
                    return CounterState.Warning;
                }
                return CounterState.Normal;
            }
        }

        /// <summary>
        /// Inline error visibility for the over-limit state. Hidden until the parent
        /// <see cref="ApertureFormControl"/> runs submit-time validation; flipping it
        /// raises <see cref="INotifyPropertyChanged.PropertyChanged"/> for this property and
        /// <see cref="OverLimitErrorMessage"/>.
        /// </summary>
        public bool OverLimitErrorVisible
        {
            get => _overLimitErrorVisible;
            internal set
            {
                if (SetProperty(ref _overLimitErrorVisible, value))
                {
                    OnPropertyChanged(nameof(OverLimitErrorMessage));
                }
            }
        }

        /// <summary>
        /// Dynamic error copy for the over-limit state, built from the live
        /// <see cref="CharacterCount"/> and <see cref="CharacterLimit"/>.
        /// </summary>
        public string OverLimitErrorMessage
        {
            get
            {
                // Example: 1012 characters against 1000 formats "12" into the localized text; at
                // or under the limit the message is empty.
                int over = CharacterCount - CharacterLimit;
                return over <= 0 ? string.Empty : string.Format(_localization["APERTURE_FORM_TEXT_TOO_LONG"], over);
            }
        }

        /// <summary>
        /// Inline error visibility for missing required answers. Flipped by the host
        /// form on submit attempt; flipped back to <c>false</c> when the user supplies a rating.
        /// </summary>
        public bool MissingRequiredErrorVisible
        {
            get => _missingRequiredErrorVisible;
            internal set => SetProperty(ref _missingRequiredErrorVisible, value);
        }

        /// <summary>
        /// Monotonically increasing token driving keyboard focus on validation failure.
        /// Incremented by <see cref="RequestFocus"/>; bound to a behavior in XAML that
        /// invokes <c>Focus()</c> on the host element when the value changes.
        /// </summary>
        public int FocusRequestToken
        {
            get => _focusRequestToken;
            private set => SetProperty(ref _focusRequestToken, value);
        }

        /// <summary>
        /// Moves keyboard focus to this question's primary input control.
        /// Used by the parent form on submit-validation failure.
        /// </summary>
        public void RequestFocus()
        {
            // Any increment counts; an equal value would not raise a change, so the token must
            // never repeat for the same element.
            FocusRequestToken++;
        }

        /// <summary>
        /// Star count selected (1-5) for <see cref="RatingResponse"/>. Stored as an int and
        /// mirrored into <see cref="RatingValues"/> as its string form for submission.
        /// </summary>
        public int StarRating
        {
            get => _starRating;
            set
            {
                // Any int is accepted here: 0 clears the rating; values above 5 fill all stars;
                // negatives fill none and add no entry to RatingValues.
                if (_starRating == value)
                {
                    return;
                }
                _starRating = value;
                // RatingValues is the only source for HasUserValue and the payload, so it is
                // rebuilt on each change and holds at most one entry.
                RatingValues.Clear();
                if (value > 0)
                {
                    RatingValues.Add(value.ToString());
                }
                foreach (var star in Stars)
                {
                    star.IsFilled = value >= star.Index;
                }
                // Only clears the error and never raises it; a later reset to 0 leaves it hidden
                // until the next submit.
                if (_missingRequiredErrorVisible && value > 0)
                {
                    MissingRequiredErrorVisible = false;
                }
                OnPropertyChanged(nameof(StarRating));
            }
        }

        /// <summary>One 1-5 star entry consumed by the rating renderer's hover/preview pass.</summary>
        public ObservableCollection<StarViewModel> Stars { get; } =
            new(Enumerable.Range(1, 5).Select(i => new StarViewModel(i)));

        /// <summary>Star-click handler bound from the templates; passes the clicked index to <see cref="StarRating"/>.</summary>
        public ICommand SetStarCommand { get; }

        /// <summary>Updates the hover preview overlay without committing the click.</summary>
        public void PreviewStars(int hoveredIndex)
        {
            foreach (var star in Stars)
            {
                star.IsPreview = hoveredIndex >= star.Index;
            }
        }

        /// <summary>
        /// Selected items for <see cref="MultiSelectResponse"/> / <see cref="CheckBoxResponse"/>
        /// questions.
        /// </summary>
        public ObservableCollection<string> StringValues { get; } = new();

        /// <summary>
        /// Selected items for <see cref="RatingResponse"/> questions. Will contain exactly zero
        /// or one entry; kept as an <see cref="ObservableCollection{T}"/> primarily for symmetry
        /// with <see cref="StringValues"/> on the submit-build path.
        /// </summary>
        public ObservableCollection<string> RatingValues { get; } = new();

        /// <summary>One-per-option entries rendered for radio / checkbox response types.</summary>
        public ObservableCollection<OptionToggleViewModel> Options { get; } = new();

        public QuestionViewModel(Question source, ILocalizationManager? localization = null)
        {
            ThrowIf.Argument.IsNull(source, nameof(source));
            Source = source;
            _localization = localization ?? LocalizationManager.Instance;
            // OptionalSuffix and Label are fixed at construction; a language change afterwards is
            // not reflected.
            OptionalSuffix = IsRequired ? string.Empty : _localization["APERTURE_FIELD_OPTIONAL_SUFFIX"];
            Label = source.Response switch
            {
                RatingResponse   => _localization["APERTURE_FIELD_LABEL_RATING"],
                SelectResponse   => _localization["APERTURE_FIELD_LABEL_CATEGORY"],
                TextAreaResponse => _localization["APERTURE_FIELD_LABEL_DETAILS"],
                _                => source.QuestionText,
            };

            // The command parameter must already be an int; a string from XAML such as "3" fails
            // the type test in Execute and is ignored.
            SetStarCommand = new SimpleRelayCommand<int>(r => StarRating = r);

            switch (source.Response)
            {
                // Multi-select and checkbox options are non-exclusive; checkbox values are plain
                // strings used as both label and value.
                case MultiSelectResponse msr:
                    foreach (var opt in msr.Options)
                    {
                        AddOption(opt.Label, opt.Value, isRadio: false);
                    }
                    break;
                case CheckBoxResponse cbr:
                    foreach (var opt in cbr.ProvidedValues)
                    {
                        AddOption(opt, opt, isRadio: false);
                    }
                    break;
                case RadioResponse rr:
                    foreach (var opt in rr.Options)
                    {
                        AddOption(opt.Label, opt.Value, isRadio: true);
                    }
                    break;
                // A select starts on its first option, so it counts as answered and is submitted
                // even if the user never touches it.
                case SelectResponse sr:
                    if (sr.Options.Count > 0)
                    {
                        StringValue = sr.Options[0].Value;
                    }
                    break;
            }
        }

        private void AddOption(string label, string value, bool isRadio)
        {
            Options.Add(new OptionToggleViewModel(label, value, isRadio, this));
        }

        internal void OnOptionToggled(OptionToggleViewModel toggled, bool isRadio)
        {
            // Radio unselect is ignored: StringValue keeps the last chosen value, since clearing
            // siblings goes through SetSelectedSilently.
            if (isRadio)
            {
                if (toggled.IsSelected)
                {
                    foreach (var opt in Options)
                    {
                        if (!ReferenceEquals(opt, toggled) && opt.IsSelected)
                        {
                            opt.SetSelectedSilently(false);
                        }
                    }
                    StringValue = toggled.Value;
                }
                return;
            }

            // Rebuilt from all options in their order on each toggle, so StringValues follows
            // option order, not click order.
            StringValues.Clear();
            foreach (var opt in Options)
            {
                if (opt.IsSelected)
                {
                    StringValues.Add(opt.Value);
                }
            }
        }

        /// <summary>
        /// Builds the <see cref="Response"/> sent at submit-time.
        /// For the four single-value variants the modified copy carries
        /// <see cref="StringValue"/> in <c>ProvidedValue</c>; for the two multi-selection
        /// variants the modified copy carries <see cref="StringValues"/> in
        /// <c>ProvidedValues</c>; for the rating variant the modified copy carries
        /// <see cref="RatingValues"/> in <c>ProvidedValues</c>; for
        /// <see cref="FileUploadResponse"/> the parsed response is returned unchanged.
        /// <para/>
        /// The parent form only calls this for answered questions, because required ones are
        /// blocked at submit time and unfilled optional ones are skipped.
        /// </summary>
        public Response BuildSubmissionResponse() => Source.Response switch
        {
            TextResponse tr => tr with { ProvidedValue = StringValue },
            TextAreaResponse tar => tar with { ProvidedValue = StringValue },
            SelectResponse sr => sr with { ProvidedValue = StringValue },
            RadioResponse rr => rr with { ProvidedValue = StringValue },
            MultiSelectResponse msr => msr with
            {
                ProvidedValues = StringValues.ToList(),
            },
            CheckBoxResponse cbr => cbr with
            {
                ProvidedValues = StringValues.ToList(),
            },
            RatingResponse rrr => rrr with
            {
                ProvidedValues = RatingValues.ToList(),
            },
            FileUploadResponse fur => fur,
            _ => Source.Response,
        };

        /// <summary>
        /// True when the question is required and the user has not supplied any answer.
        /// Used by the host form's submit-time validation to flip
        /// <see cref="MissingRequiredErrorVisible"/>.
        /// </summary>
        public bool HasMissingRequired =>
            IsRequired &&
            Source.Response is not FileUploadResponse &&
            !HasUserValue;

        /// <summary>
        /// True when the user has supplied at least one answer. Unanswered questions are left
        /// out of the submitted payload; file-upload questions never count as answered.
        /// </summary>
        public bool HasUserValue => Source.Response switch
        {
            TextResponse        => !string.IsNullOrWhiteSpace(StringValue),
            TextAreaResponse    => !string.IsNullOrWhiteSpace(StringValue),
            SelectResponse      => !string.IsNullOrWhiteSpace(StringValue),
            RadioResponse       => !string.IsNullOrWhiteSpace(StringValue),
            MultiSelectResponse => StringValues.Count > 0,
            CheckBoxResponse    => StringValues.Count > 0,
            RatingResponse      => RatingValues.Count > 0,
            FileUploadResponse  => false,
            _                   => true,
        };

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        private sealed class SimpleRelayCommand<T> : ICommand
        {
            private readonly System.Action<T> _execute;

            public SimpleRelayCommand(System.Action<T> execute)
            {
                _execute = execute;
            }

            public event EventHandler? CanExecuteChanged;

            public bool CanExecute(object? parameter) => true;

            public void Execute(object? parameter)
            {
                if (parameter is T typed)
                {
                    _execute(typed);
                }
            }
        }
    }
}
