using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls
{
    /// <summary>
    /// Hosts parsed Aperture customer feedback as a single form with one Submit (validates every
    /// question, then serialises a <see cref="Form"/> with one <c>CustomerResponse</c> per answered
    /// question and calls <see cref="OnSubmit"/>). Per-question Required and over-limit validation
    /// surface inline on the renderer; the form-level status message uses localized text.
    /// </summary>
    public sealed class ApertureFormControl : Control, INotifyPropertyChanged
    {
        /// <summary>
        /// Currently hosted parsed form. Setting this rebuilds <see cref="QuestionItems"/> and
        /// clears prior errors and submitted state.
        /// </summary>
        public static readonly DependencyProperty FormProperty =
            DependencyProperty.Register(
                nameof(Form),
                typeof(FormTemplate),
                typeof(ApertureFormControl),
                new FrameworkPropertyMetadata(default(FormTemplate), OnFormChanged));

        /// <summary>
        /// Async submit handler. Receives the sanitised <see cref="Form"/> payload only after
        /// every question passes validation. Returns <c>true</c> on a 2xx-equivalent
        /// outcome (the UI then transitions to the success state and disables further
        /// submission); <c>false</c> on a non-success outcome (e.g. HTTP 4xx/5xx) — at which
        /// point the UI sets the error status and leaves the form editable. Exceptions are
        /// caught and routed to <see cref="ApertureSubmitFailedEventArgs.Error"/>.
        /// </summary>
        public static readonly DependencyProperty OnSubmitProperty =
            DependencyProperty.Register(
                nameof(OnSubmit),
                typeof(Func<Form, Task<bool>>),
                typeof(ApertureFormControl),
                new FrameworkPropertyMetadata(default(Func<Form, Task<bool>>)));

        /// <summary>
        /// Guards SubmitAsync against re-entry while a handler call is in flight; always cleared in
        /// the finally block, whatever the outcome.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set only after the handler accepts; from then on SubmitAsync returns at once until a new
        /// Form resets it.
        /// </summary>
        private bool _isSubmitted;
        private string? _statusMessage;

        static ApertureFormControl()
        {
            // Points the default style key at this type so the themed template is found without a
            // Style on each instance.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ApertureFormControl),
                new FrameworkPropertyMetadata(typeof(ApertureFormControl)));
        }

        public FormTemplate? Form
        {
            get => (FormTemplate?)GetValue(FormProperty);
            set => SetValue(FormProperty, value);
        }

        private static void OnFormChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ApertureFormControl)d).RebuildQuestionViewModels();
        }

        /// <summary>
        /// Runs on every Form change, including null. Answers, error flags and focus tokens on the
        /// old view-models are dropped with them, and submitted state and status text are reset so
        /// a new form starts editable.
        /// </summary>
        private void RebuildQuestionViewModels()
        {
            QuestionItems.Clear();
            IsSubmitted = false;
            StatusMessage = null;
            if (Form is null)
            {
                return;
            }
            foreach (var source in Form.Questions)
            {
                QuestionItems.Add(new QuestionViewModel(source));
            }
        }

        /// <summary>
        /// Async submit callback. See <see cref="OnSubmitProperty"/> for the contract.
        /// </summary>
        public Func<Form, Task<bool>>? OnSubmit
        {
            get => (Func<Form, Task<bool>>?)GetValue(OnSubmitProperty);
            set => SetValue(OnSubmitProperty, value);
        }

        /// <summary>
        /// Raised when validation fails, no handler is wired, or the submit handler throws or
        /// returns <c>false</c>. The host owns the logger; this control does not log directly.
        /// </summary>
        public event EventHandler<ApertureSubmitFailedEventArgs>? SubmitFailed;

        public ICommand SubmitCommand { get; }

        private readonly ILocalizationManager _localization = LocalizationManager.Instance;

        /// <summary>
        /// One <see cref="QuestionViewModel"/> per source <see cref="Question"/> in the current
        /// <see cref="Form"/>. Rebuilt whenever <see cref="Form"/> is set.
        /// </summary>
        public ObservableCollection<QuestionViewModel> QuestionItems { get; } =
            new();

        public ApertureFormControl()
        {
            SubmitCommand = new SimpleAsyncRelayCommand(SubmitAsync);
        }

        // ── Form state ──────────────────────────────────────────────────────────

        public bool IsBusy
        {
            get => _isBusy;
            private set => SetField(ref _isBusy, value, nameof(IsBusy));
        }

        public bool IsSubmitted
        {
            get => _isSubmitted;
            private set
            {
                if (SetField(ref _isSubmitted, value, nameof(IsSubmitted)))
                {
                    OnPropertyChanged(nameof(IsNotSubmitted));
                }
            }
        }

        public bool IsNotSubmitted => !IsSubmitted;

        public string? StatusMessage
        {
            get => _statusMessage;
            private set => SetField(ref _statusMessage, value, nameof(StatusMessage));
        }

        private async Task SubmitAsync()
        {
            // Both guards return without raising SubmitFailed, so a double click or a click after
            // success is silently ignored.
            if (IsBusy || IsSubmitted)
            {
                return;
            }
            // An empty or missing form never reaches validation or the handler and raises no
            // event.
            if (Form is null || QuestionItems.Count == 0)
            {
                return;
            }
            // Validation runs over every question before focus moves, so all inline errors show at
            // once, not only the first.
            var firstInvalid = RunSubmitValidation(QuestionItems);
            if (firstInvalid is not null)
            {
                firstInvalid.RequestFocus();
                // No StatusMessage is set here; the errors shown on each question carry the
                // message.
                SubmitFailed?.Invoke(this, new ApertureSubmitFailedEventArgs(null, "Validation failed: per-question errors visible."));
                return;
            }
            if (OnSubmit is null)
            {
                StatusMessage = _localization["APERTURE_FORM_SUBMIT_FAILED"];
                SubmitFailed?.Invoke(this, new ApertureSubmitFailedEventArgs(null, "OnSubmit handler is not wired."));
                return;
            }
            // IsBusy is raised before any await so a second command arriving during the handler
            // call hits the guard above.
            IsBusy = true;
            StatusMessage = _localization["APERTURE_FORM_SUBMITTING"];
            try
            {
                var responses = new List<CustomerResponse>(QuestionItems.Count);
                foreach (var vm in QuestionItems)
                {
                    // Unanswered questions are omitted rather than sent empty. File-upload
                    // questions never count as answered, so they are never in the payload.
                    if (!vm.HasUserValue)
                    {
                        continue;
                    }
                    responses.Add(new CustomerResponse
                    {
                        Question = vm.Source.QuestionText,
                        Response = vm.BuildSubmissionResponse(),
                        Pii = vm.Source.Pii,
                    });
                }
                // Header fields are copied from the template so the response carries the same
                // category, name, version and locale it was built from.
                var submission = new Form
                {
                    Category = Form.Category,
                    Name = Form.Name,
                    Version = Form.Version,
                    Locale = Form.Locale,
                    CustomerResponses = responses,
                };
                // Stays on the UI thread so the property setters below, which raise change
                // notifications, run on the dispatcher.
                bool accepted = await OnSubmit(submission).ConfigureAwait(true);
                if (accepted)
                {
                    IsSubmitted = true;
                    StatusMessage = _localization["APERTURE_FORM_SUCCESS_DEFAULT"];
                }
                else
                {
                    StatusMessage = _localization["APERTURE_FORM_SUBMIT_FAILED"];
                    SubmitFailed?.Invoke(this, new ApertureSubmitFailedEventArgs(null, "Handler returned false."));
                }
            }
            catch (Exception ex)
            {
                StatusMessage = _localization["APERTURE_FORM_SUBMIT_FAILED"];
                SubmitFailed?.Invoke(this, new ApertureSubmitFailedEventArgs(ex, ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Marks every invalid question visible and returns the first one in collection order, or
        /// null when all pass. One question can show both the over-limit and missing-required
        /// errors.
        /// </summary>
        internal static QuestionViewModel? RunSubmitValidation(IEnumerable<QuestionViewModel> questions)
        {
            QuestionViewModel? first = null;
            foreach (var vm in questions)
            {
                bool hasError = false;
                if (vm.IsOverTextLimit)
                {
                    vm.OverLimitErrorVisible = true;
                    hasError = true;
                }
                if (vm.HasMissingRequired)
                {
                    vm.MissingRequiredErrorVisible = true;
                    hasError = true;
                }
                if (hasError && first is null)
                {
                    first = vm;
                }
            }
            return first;
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool SetField<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(name);
            return true;
        }

        private sealed class SimpleAsyncRelayCommand : ICommand
        {
            private readonly Func<Task> _execute;
            private bool _running;

            public SimpleAsyncRelayCommand(Func<Task> execute)
            {
                _execute = execute;
            }

            public event EventHandler? CanExecuteChanged;

            public bool CanExecute(object? parameter) => !_running;

            /// <summary>
            /// async void is needed to fit ICommand.Execute. The empty catch keeps an exception
            /// from reaching the dispatcher as unhandled; SubmitAsync already catches handler
            /// failures itself.
            /// </summary>
            public async void Execute(object? parameter)
            {
                // Covers calls that skip CanExecute, such as direct invocation or a re-entrant key
                // press.
                if (_running)
                {
                    return;
                }
                _running = true;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                try
                {
                    await _execute().ConfigureAwait(true);
                }
                catch
                {
                }
                finally
                {
                    _running = false;
                    CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
