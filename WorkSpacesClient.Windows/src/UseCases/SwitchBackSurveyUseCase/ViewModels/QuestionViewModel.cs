/*
 * Wraps one survey question and holds the customer's answer in the shape its response type needs:
 * StringValue for text, StringValues rebuilt from the option toggles for multi-select, and
 * RatingValues driven by StarRating for ratings. BuildSubmissionResponse copies the answer into a
 * new response object for sending. HasUserValue and HasMissingRequired use the same type checks to
 * validate the answer before submission.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WorkSpacesClient.Common.Services.Aperture.Models;
using ApertureResponse = WorkSpacesClient.Common.Services.Aperture.Models.Response;

namespace WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase.ViewModels
{
    public sealed class QuestionViewModel : INotifyPropertyChanged
    {
        public Question Source { get; }
        public ApertureResponse Response => Source.Response;

        public string Label => Source.QuestionText;
        public string Description => Source.QuestionDescription;
        public string? Placeholder => Source.QuestionPlaceholder;
        /// <summary>
        /// A question with no response object is never required.
        /// </summary>
        public bool IsRequired => Source.Response != null && Source.Response.IsRequired;

        private string? _stringValue;
        public string? StringValue
        {
            get => _stringValue;
            set => SetProperty(ref _stringValue, value);
        }

        public ObservableCollection<string> StringValues { get; } = new();
        public ObservableCollection<string> RatingValues { get; } = new();
        public ObservableCollection<OptionToggleViewModel> Options { get; } = new();

        // Star rating: maps 1..5 to RatingValues = [rating]. 0 = unset.
        // Backed field drives the 5 IsFilled flags, plus exposes a per-instance SetStarCommand
        // that lets each star button bind its CommandParameter to its 1..5 index.
        private int _starRating;
        /// <summary>
        /// For example, setting 3 gives RatingValues ["3"] and Star1Filled through Star3Filled
        /// true; setting 0 empties RatingValues, so the question has no value. Setting the value it
        /// already has returns early and leaves RatingValues untouched.
        /// </summary>
        public int StarRating
        {
            get => _starRating;
            set
            {
                if (!SetProperty(ref _starRating, value)) return;
                RatingValues.Clear();
                if (value > 0)
                {
                    RatingValues.Add(value.ToString());
                }
                OnPropertyChanged(nameof(Star1Filled));
                OnPropertyChanged(nameof(Star2Filled));
                OnPropertyChanged(nameof(Star3Filled));
                OnPropertyChanged(nameof(Star4Filled));
                OnPropertyChanged(nameof(Star5Filled));
            }
        }

        public bool Star1Filled => StarRating >= 1;
        public bool Star2Filled => StarRating >= 2;
        public bool Star3Filled => StarRating >= 3;
        public bool Star4Filled => StarRating >= 4;
        public bool Star5Filled => StarRating >= 5;

        public ICommand SetStarCommand { get; }

        public QuestionViewModel(Question source)
        {
            Source = source;
            // The parameter must be a string that parses as an integer; anything else is ignored,
            // and the star rating stays as it was.
            SetStarCommand = new SimpleRelayCommand<string>(s =>
            {
                if (int.TryParse(s, out var n))
                {
                    StarRating = n;
                }
            });

            // MultiSelect → expand Options
            if (source.Response is MultiSelectResponse msr)
            {
                // Each option of a multi-select response gets one toggle, in the order the
                // template lists them. Other response types leave Options empty.
                foreach (var o in msr.Options)
                {
                    Options.Add(new OptionToggleViewModel(o.Label, o.Value, this));
                }
            }
        }

        /// <summary>
        /// The list is rebuilt from scratch in option order, not click order. For example, with
        /// options A, B, C, selecting C and then A gives ["A", "C"].
        /// </summary>
        internal void OnOptionToggled()
        {
            StringValues.Clear();
            foreach (var opt in Options)
            {
                if (opt.IsSelected) StringValues.Add(opt.Value);
            }
        }

        /// <summary>
        /// Build the Response to submit. Carries the user-entered values into the matching
        /// response shape (text responses use StringValue, MultiSelect uses StringValues,
        /// Rating uses RatingValues). Any other response type falls back to Source.Response.
        /// </summary>
        public ApertureResponse BuildSubmissionResponse()
        {
            // Cases are tested from the top and the first type that matches wins. Each built
            // response copies the template's settings and takes only the provided values from this
            // view model.
            switch (Source.Response)
            {
                case TextAreaResponse ta:
                    return new TextAreaResponse
                    {
                        IsRequired = ta.IsRequired,
                        MinLength = ta.MinLength,
                        MaxLength = ta.MaxLength,
                        ProvidedValue = StringValue,
                    };
                case TextResponse tr:
                    return new TextResponse
                    {
                        IsRequired = tr.IsRequired,
                        MinLength = tr.MinLength,
                        MaxLength = tr.MaxLength,
                        ProvidedValue = StringValue,
                    };
                case MultiSelectResponse msr:
                    return new MultiSelectResponse
                    {
                        IsRequired = msr.IsRequired,
                        Options = msr.Options,
                        ProvidedValues = StringValues.ToList(),
                    };
                case RatingResponse rr:
                    return new RatingResponse
                    {
                        IsRequired = rr.IsRequired,
                        RowLabels = rr.RowLabels,
                        ColumnLabels = rr.ColumnLabels,
                        ProvidedValues = RatingValues.ToList(),
                    };
                default:
                    return Source.Response;
            }
        }

        /// <summary>
        /// A required question whose response type has no case in HasUserValue always counts as
        /// answered, so it never blocks submission.
        /// </summary>
        public bool HasMissingRequired => IsRequired && !HasUserValue;

        public bool HasUserValue
        {
            get
            {
                // The default arm also matches a null response, so such a question counts as
                // answered and is sent with a null response.
                return Source.Response switch
                {
                    TextAreaResponse _ => !string.IsNullOrWhiteSpace(StringValue),
                    TextResponse _ => !string.IsNullOrWhiteSpace(StringValue),
                    MultiSelectResponse _ => StringValues.Count > 0,
                    RatingResponse _ => RatingValues.Count > 0,
                    _ => true,
                };
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            // Returning false on an equal value lets callers such as StarRating skip their
            // follow-up work.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        // Local typed relay command for per-instance star buttons. Stateless.
        private sealed class SimpleRelayCommand<T> : ICommand
        {
            private readonly Action<T> _execute;

            public SimpleRelayCommand(Action<T> execute)
            {
                _execute = execute;
            }

            public event EventHandler? CanExecuteChanged;

            public bool CanExecute(object? parameter) => true;

            public void Execute(object? parameter)
            {
                // A parameter of any other type, including null, is ignored; CanExecute is always
                // true and CanExecuteChanged is never raised.
                if (parameter is T typed)
                {
                    _execute(typed);
                }
            }
        }
    }
}
