/*
 * Drives the switch-back survey dialog. The view model gets a form template through
 * SetFormTemplate and wraps each question in a QuestionViewModel. When the dialog loads, it
 * records the show time in user settings and then enables Submit, whether or not that save
 * succeeded. On submit it checks required answers and builds a Form request from the answered
 * questions plus metadata filtered by the template's declared keys. It sends that request through
 * the Aperture client, shows a thanks message and closes after a short pause; on failure it shows
 * an error and stays open for a retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WorkSpacesClient.Common.Infrastructure;
using WorkSpacesClient.Common.Infrastructure.Diagnostics;
using WorkSpacesClient.Common.Services.Aperture;
using WorkSpacesClient.Common.Services.Aperture.Models;
using WorkSpacesClient.Common.Services.Localization;
using WorkSpacesClient.Common.UseCases.SettingUseCase;
using WorkSpacesClient.Common.UseCases.SwitchBackSurveyUseCase;
using WorkSpacesClient.Windows.Infrastructure.Dialog;
using WorkSpacesClient.Windows.UI;
using WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase.ViewModels;

namespace WorkSpacesClient.Windows.UseCases.SwitchBackSurveyUseCase
{
    public class SwitchBackSurveyViewModel : DialogViewModelBase<ISwitchBackSurveyPresenterInput>, ISwitchBackSurveyPresenterOutput
    {
        // Client-side auto-close after success animation.
        private const int AutoCloseAfterSubmitMs = 1500;

        private readonly IApertureClient _apertureClient;
        private readonly ISettingsInteractor _settings;
        private readonly IDevice _device;
        /// <summary>
        /// This is read once, in the constructor, and supplies the optional SessionId and Region
        /// metadata values; it is Empty when reading fails or yields nothing.
        /// </summary>
        private readonly SwitchBackFeedbackContext _feedbackContext;

        // Set once the dialog has loaded and the cooldown burn has been attempted. The Submit
        // command enables only when this is true.
        private bool _cooldownBurned;

        /// <summary>
        /// This starts as an empty list so that SubmitAsync can query it before any template
        /// arrives; SetFormTemplate replaces the whole list rather than changing it in place.
        /// </summary>
        public IReadOnlyList<QuestionViewModel> QuestionItems { get; private set; } = new List<QuestionViewModel>();

        public SwitchBackSurveyViewModel(
            IApertureClient apertureClient,
            ISettingsInteractor settings,
            IDevice device,
            ISwitchBackFeedbackContextReader feedbackContextReader)
        {
            _apertureClient = apertureClient;
            _settings = settings;
            _device = device;
            _feedbackContext = ReadFeedbackContext(feedbackContextReader);
            // CanExecute reads _cooldownBurned, so the Submit button stays disabled until
            // EnableSubmit sets the flag and raises CanExecuteChanged.
            SubmitCommand = new RelayCommand(async () => await SubmitAsync(), () => _cooldownBurned);
            SkipCommand = new RelayCommand(() => Dismiss(DismissReason.SkipButton));
        }

        /// <summary>
        /// A failure here must not stop the dialog from being built, so every exception is logged
        /// and turned into SwitchBackFeedbackContext.Empty.
        /// </summary>
        private static SwitchBackFeedbackContext ReadFeedbackContext(ISwitchBackFeedbackContextReader feedbackContextReader)
        {
            try
            {
                // A null reader, or a reader that returns null, also falls back to Empty, so later
                // code never has to check for null.
                return feedbackContextReader?.ReadAndDelete() ?? SwitchBackFeedbackContext.Empty;
            }
            catch (Exception ex)
            {
                Log.Warning("[SwitchBackFeedbackContext] ConsumeFailed exception={ExceptionType} message={Message}",
                    ex.GetType().Name,
                    ex.Message);
                return SwitchBackFeedbackContext.Empty;
            }
        }

        // Dialog framework hook.
        public override string DialogTitle => LocalizedStrings.SWITCH_BACK_SURVEY_HEADER;

        // Header-line text bound directly in the View.
        public string Header => LocalizedStrings.SWITCH_BACK_SURVEY_HEADER;
        public string SubHeader => LocalizedStrings.SWITCH_BACK_SURVEY_SUBHEADER;
        public string SkipLabel => LocalizedStrings.SWITCH_BACK_SURVEY_SKIP;
        public string SubmitLabel => LocalizedStrings.SWITCH_BACK_SURVEY_SUBMIT;
        public string SubmittingLabel => LocalizedStrings.SWITCH_BACK_SURVEY_SUBMITTING;
        public string ThanksLabel => LocalizedStrings.SWITCH_BACK_SURVEY_THANKS;

        private FormTemplate? _form;
        /// <summary>
        /// This stays null until SetFormTemplate runs; SubmitAsync does nothing while it is null,
        /// and BuildSubmissionMetadata reads it without checking.
        /// </summary>
        public FormTemplate? Form
        {
            get => _form;
            private set => SetProperty(ref _form, value);
        }

        private bool _isSubmitting;
        public bool IsSubmitting
        {
            get => _isSubmitting;
            private set => SetProperty(ref _isSubmitting, value);
        }

        private bool _isSubmitted;
        public bool IsSubmitted
        {
            get => _isSubmitted;
            private set => SetProperty(ref _isSubmitted, value);
        }

        private string _statusMessage;
        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        public RelayCommand SubmitCommand { get; }
        public RelayCommand SkipCommand { get; }

        /// <summary>
        /// The survey's last-shown time is stamped into user settings. Each outcome (null settings,
        /// a save that returns false, or an exception) is only logged, and the finally block
        /// enables Submit in every case.
        /// </summary>
        public async Task OnDialogLoadedAsync()
        {
            try
            {
                var dto = _settings.GetUserSettings();
                if (dto == null)
                {
                    Log.Warning("[SwitchBackSurvey] CooldownNotBurned reason={Reason}", "DtoNull");
                    return;
                }

                var burnedAt = DateTimeOffset.UtcNow;
                dto.LastSwitchBackSurveyShownAt = burnedAt;
                // ConfigureAwait(true) resumes on the captured context, normally the UI thread,
                // before the finally block raises CanExecuteChanged.
                if (await _settings.SaveSettings(dto).ConfigureAwait(true))
                {
                    Log.Info("[SwitchBackSurvey] Shown");
                    Log.Info("[SwitchBackSurvey] CooldownBurned LastSwitchBackSurveyShownAt={BurnedAt:o}", burnedAt);
                }
                else
                {
                    Log.Warning("[SwitchBackSurvey] CooldownNotBurned reason={Reason}", "SaveReturnedFalse");
                }
            }
            catch (Exception ex)
            {
                Log.Warning("[SwitchBackSurvey] CooldownNotBurned reason={Reason} message={Message}",
                    "Exception", ex.Message);
            }
            finally
            {
                // Because this sits in finally, Submit becomes usable even when the timestamp
                // could not be saved; the flag records that an attempt was made, not that it
                // succeeded.
                EnableSubmit();
            }
        }

        private void EnableSubmit()
        {
            _cooldownBurned = true;
            // CanExecuteChanged is raised only when a WPF Application exists. The flag is set
            // either way, so both CanExecute and the check in SubmitAsync already see true.
            if (System.Windows.Application.Current != null)
            {
                SubmitCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// This is an async void wrapper for callers that cannot await. The awaited method catches
        /// its own exceptions in the try block, so the only thing that can escape is an exception
        /// from EnableSubmit.
        /// </summary>
        public async void OnDialogLoaded()
        {
            await OnDialogLoadedAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// A null template clears the question list. Otherwise each question gets one
        /// QuestionViewModel, in template order.
        /// </summary>
        public void SetFormTemplate(FormTemplate template)
        {
            Form = template;
            var items = new List<QuestionViewModel>();
            if (template != null)
            {
                foreach (var q in template.Questions)
                {
                    items.Add(new QuestionViewModel(q));
                }
            }
            QuestionItems = items;
            // QuestionItems has a plain private setter, so the change has to be announced
            // explicitly for the view's bindings to update.
            OnPropertyChanged(nameof(QuestionItems));
        }

        public void CloseWindow()
        {
            CloseDialog();
        }

        private enum DismissReason { SkipButton, AfterSubmit }

        /// <summary>
        /// Only a skip gets its own log line here; the submit path has already logged "Submitted"
        /// before it dismisses.
        /// </summary>
        private void Dismiss(DismissReason reason)
        {
            if (reason == DismissReason.SkipButton)
            {
                Log.Info("[SwitchBackSurvey] Skipped dismissType={DismissType}", "skipButton");
            }

            CloseWindow();
        }

        /// <summary>
        /// Only keys that the template declares and that have a non-blank value are sent. For
        /// example, with template keys ClientVersion, Service, Region, Service and a blank Region,
        /// the result is ClientVersion and Service (the duplicate is skipped, and Region has no
        /// value). Origin, and SessionId if it was set, are then logged as omitted.
        /// </summary>
        private List<Metadata> BuildSubmissionMetadata()
        {
            // Switch-back submissions carry an explicit sender triple plus runtime context.
            // Keys are only added when the template declares them.
            var declaredValues = new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["ClientVersion"] = _device.ProductVersion,
                ["Service"] = "WSP-Classic-SwitchBack",
                ["Origin"] = "switch-back",
            };

            // SessionId and Region go into the dictionary only when they are non-blank; otherwise
            // the template may declare them but they are never sent.
            if (!string.IsNullOrWhiteSpace(_feedbackContext.SessionId))
            {
                declaredValues["SessionId"] = _feedbackContext.SessionId;
            }

            if (!string.IsNullOrWhiteSpace(_feedbackContext.Region))
            {
                declaredValues["Region"] = _feedbackContext.Region;
            }

            var templateKeys = Form.MetadataList?
                .Where(item => item != null && !string.IsNullOrWhiteSpace(item.Key))
                .Select(item => item.Key)
                .ToList();

            // If the template declares no usable keys, all five known keys are allowed, so every
            // non-blank value is sent.
            if (templateKeys == null || templateKeys.Count == 0)
            {
                templateKeys = new List<string> { "ClientVersion", "SessionId", "Service", "Origin", "Region" };
            }

            var metadata = new List<Metadata>(templateKeys.Count);
            var emittedKeys = new HashSet<string>(StringComparer.Ordinal);
            foreach (var key in templateKeys)
            {
                // HashSet.Add returns false for a key it has already seen, so a key repeated in
                // the template is sent only once.
                if (!emittedKeys.Add(key))
                {
                    continue;
                }

                if (declaredValues.TryGetValue(key, out var value) && !string.IsNullOrWhiteSpace(value))
                {
                    metadata.Add(new Metadata { Key = key, Value = value });
                }
            }

            // This compares the keys with the template list in use, including the fallback list,
            // so when the fallback applies nothing is reported as omitted.
            var omittedKeys = declaredValues.Keys
                .Where(key => !templateKeys.Contains(key, StringComparer.Ordinal))
                .ToList();
            if (omittedKeys.Count > 0)
            {
                Log.Warning("[SwitchBackSurvey] Metadata omitted because template does not declare keys={OmittedKeys}",
                    string.Join(",", omittedKeys));
            }

            Log.Info("[SwitchBackSurvey] Metadata keys template={TemplateKeys} submission={SubmissionKeys}",
                string.Join(",", templateKeys),
                string.Join(",", metadata.Select(item => item.Key)));

            return metadata;
        }

        /// <summary>
        /// Each guard returns quietly: a submit already running or finished, no template, Submit
        /// not yet enabled, or a required answer missing. Only the last one shows a message, and
        /// none of them sets IsSubmitting.
        /// </summary>
        public async Task SubmitAsync()
        {
            if (IsSubmitting || IsSubmitted) return;
            if (Form == null) return;

            // Defense in depth alongside the command's CanExecute.
            if (!_cooldownBurned)
            {
                return;
            }

            // The validation message replaces any earlier status. Nothing is sent until every
            // required question has a user value.
            if (QuestionItems.Any(q => q.HasMissingRequired))
            {
                StatusMessage = LocalizedStrings.SWITCH_BACK_SURVEY_VALIDATION_REQUIRED;
                return;
            }

            // IsSubmitting is set before the first await, so a second call made during the network
            // request or the closing pause returns at the first guard.
            IsSubmitting = true;
            StatusMessage = SubmittingLabel;
            try
            {
                var customerResponses = new List<CustomerResponse>();
                int reasonsCount = 0;
                int rating = 0;
                bool hasFreeText = false;

                foreach (var q in QuestionItems)
                {
                    // The response is built for every question but sent only for those the
                    // customer answered. Questions with an unrecognized response type always count
                    // as answered.
                    var resp = q.BuildSubmissionResponse();

                    // Submit only answers the customer actually gave; optional empty
                    // questions are left out.
                    if (!q.HasUserValue)
                    {
                        continue;
                    }

                    customerResponses.Add(new CustomerResponse
                    {
                        Question = q.Source.QuestionText,
                        Response = resp,
                        Pii = q.Source.Pii,
                    });

                    // These counters are used only in the "Submitted" log line. Each matching
                    // question overwrites them, so when several questions share a type, the last
                    // answered one decides the value.
                    if (resp is MultiSelectResponse msr && msr.ProvidedValues != null)
                    {
                        reasonsCount = msr.ProvidedValues.Count;
                    }
                    else if (resp is RatingResponse rr && rr.ProvidedValues is { Count: > 0 })
                    {
                        // If the first rating value is not numeric, TryParse sets rating to 0.
                        int.TryParse(rr.ProvidedValues[0], out rating);
                    }
                    else if (resp is TextAreaResponse ta)
                    {
                        hasFreeText = !string.IsNullOrWhiteSpace(ta.ProvidedValue);
                    }
                }

                var metadata = BuildSubmissionMetadata();

                var formRequest = new WorkSpacesClient.Common.Services.Aperture.Models.Form
                {
                    Category = Form.Category,
                    Name = Form.Name,
                    Version = Form.Version,
                    Locale = Form.Locale,
                    CustomerResponses = customerResponses,
                    MetadataList = metadata,
                };

                var ok = await _apertureClient.SubmitAsync(formRequest).ConfigureAwait(true);

                if (ok)
                {
                    // IsSubmitted blocks any further submits. IsSubmitting stays true through the
                    // delay and the dismiss, until the finally block runs.
                    IsSubmitted = true;
                    StatusMessage = ThanksLabel;
                    Log.Info("[SwitchBackSurvey] Submitted rating={Rating} reasonsCount={ReasonsCount} hasFreeText={HasFreeText}",
                        rating, reasonsCount, hasFreeText);

                    // Pause briefly so the customer sees the confirmation, then dismiss.
                    await Task.Delay(AutoCloseAfterSubmitMs).ConfigureAwait(true);
                    Dismiss(DismissReason.AfterSubmit);
                }
                else
                {
                    // IsSubmitted stays false, so once the finally block clears IsSubmitting the
                    // customer can submit again.
                    StatusMessage = LocalizedStrings.SWITCH_BACK_SURVEY_SUBMIT_FAILED;
                    Log.Warning("[SwitchBackSurvey] SubmitFailed");
                }
            }
            catch (Exception ex)
            {
                StatusMessage = LocalizedStrings.SWITCH_BACK_SURVEY_SUBMIT_FAILED;
                Log.Warning("[SwitchBackSurvey] SubmitFailed exception={ExceptionType} message={Message}",
                    ex.GetType().Name,
                    ex.Message);
            }
            finally
            {
                // This runs after success, failure or an exception, so a failed attempt never
                // leaves the dialog stuck in the submitting state.
                IsSubmitting = false;
            }
        }

        // Customer-dismissible: native X close button is allowed.
        public override bool WindowShouldClose() => true;
    }
}
