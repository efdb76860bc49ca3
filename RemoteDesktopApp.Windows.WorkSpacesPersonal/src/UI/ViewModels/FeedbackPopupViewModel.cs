#if WorkSpacesPersonal
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using SpringboardApertureModels = RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels
{
    /// <summary>
    /// ViewModel for the Springboard feedback popup, hosting the Aperture
    /// dynamic-question form.
    /// </summary>
    public partial class FeedbackPopupViewModel : ViewModelBase, IDisposable
    {
        private readonly IApertureClient _apertureClient;
        private readonly IFeedbackService _feedbackService;
        private readonly IFeedbackContextProvider _contextProvider;
        private readonly ILocalizationManager _localization;
        private readonly ILogger _logger;

        // Replaced on every LoadAsync call; a newer load cancels the prior one so
        // a slow initial fetch can't overwrite a forced reload that started after it.
        private CancellationTokenSource _loadCts;

        [ObservableProperty]
        private SpringboardApertureModels.FormTemplate _form;

        /// <summary>
        /// Localized error message surfaced when the form fails to load while no
        /// form has been loaded yet.
        /// </summary>
        [ObservableProperty]
        private string _loadErrorMessage;

        /// <summary>
        /// True while a FormTemplate fetch is in flight.
        /// </summary>
        [ObservableProperty]
        private bool _isLoading;

        /// <summary>True once a dynamic-question Form has been loaded.</summary>
        public bool UseDynamicForm => Form != null;

        /// <summary>Submit handler for the dynamic form.</summary>
        public Func<SpringboardApertureModels.Form, Task<bool>> DynamicSubmitHandler { get; }

        /// <summary>Re-attempts the form fetch.</summary>
        public ICommand RetryLoadCommand { get; }

        #region Constructor

        public FeedbackPopupViewModel(
            IApertureClient apertureClient,
            IFeedbackService feedbackService,
            IFeedbackContextProvider contextProvider,
            ILocalizationManager localization = null)
        {
            ThrowIf.Argument.IsNull(apertureClient, nameof(apertureClient));
            ThrowIf.Argument.IsNull(feedbackService, nameof(feedbackService));
            ThrowIf.Argument.IsNull(contextProvider, nameof(contextProvider));

            _apertureClient = apertureClient;
            _feedbackService = feedbackService;
            _contextProvider = contextProvider;
            _localization = localization ?? LocalizationManager.Instance;

            _logger = TelemetryHelper.GetLauncherLogger();

            // Dynamic-form submit path: submits the responses with the session context
            // and raises Submitted on success.
            DynamicSubmitHandler = async submission =>
            {
                var context = _contextProvider.BuildContext();
                _logger.Info(
                    "[FeedbackPopupViewModel] DynamicSubmitHandler invoked — Service: {Service}, SessionId: {SessionId}, ResponseCount: {Count}",
                    context.Service,
                    context.SessionId ?? "(null)",
                    submission?.CustomerResponses?.Count ?? 0);
                try
                {
                    // ConfigureAwait(true) — Submitted subscribers may touch UI state,
                    // so the continuation stays on the captured synchronization context.
                    var success = await _feedbackService.SubmitFeedbackAsync(submission, context).ConfigureAwait(true);
                    _logger.Info(
                        "[FeedbackPopupViewModel] DynamicSubmitHandler result — Service: {Service}, Success: {Success}",
                        context.Service,
                        success);

                    if (success)
                    {
                        try
                        {
                            Submitted?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception submittedEx)
                        {
                            _logger.Error(
                                "[FeedbackPopupViewModel] Submitted handler threw — {Message}",
                                submittedEx.Message);
                        }
                    }

                    return success;
                }
                catch (Exception ex)
                {
                    _logger.Error(
                        "[FeedbackPopupViewModel] DynamicSubmitHandler threw — {Message}",
                        ex.Message);
                    return false;
                }
            };

            RetryLoadCommand = new AsyncRelayCommand(() => LoadAsync(forceReload: false));

            // Reload the form in the newly selected language.
            _localization.PropertyChanged += OnLocalizationChanged;

            _logger.Info("[FeedbackPopupViewModel] Initialized");

            _ = LoadAsync();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Refresh the FormTemplate from Aperture.
        /// On failure, leaves <see cref="UseDynamicForm"/> false so the UI can
        /// surface the inline <see cref="LoadErrorMessage"/> with a retry button.
        ///
        /// Every load aborts any in-flight prior load and discards a stale result
        /// (cancellation guard), so the latest request gets the final say.
        /// </summary>
        public async Task LoadAsync(bool forceReload = false)
        {
            if (!forceReload && Form != null)
            {
                LoadErrorMessage = null;
                return;
            }

            // Supersede any prior load: cancel the in-flight fetch (its continuation
            // will see the cancellation and bail) and install a fresh token.
            _loadCts?.Cancel();
            _loadCts?.Dispose();
            var cts = new CancellationTokenSource();
            _loadCts = cts;
            var token = cts.Token;

            var hadForm = Form != null;
            IsLoading = true;
            LoadErrorMessage = null;
            try
            {
                var locale = ResolveApertureLocale();
                _logger.Info(
                    "[FeedbackPopupViewModel] LoadAsync — fetching FormTemplate (locale={Locale}, forceReload={Force})",
                    locale,
                    forceReload);

                var form = await _apertureClient.GetFormTemplateAsync(
                    "Springboard",
                    "SpringboardUserFeedback",
                    "2.0.0",
                    locale,
                    token).ConfigureAwait(true);

                // A newer load has started — discard this stale result so it can't
                // overwrite the load that replaced it.
                if (token.IsCancellationRequested)
                {
                    _logger.Info("[FeedbackPopupViewModel] LoadAsync — superseded by a newer load; discarding result");
                    return;
                }

                if (form == null)
                {
                    _logger.Warning("[FeedbackPopupViewModel] LoadAsync — handler returned null");
                    if (!hadForm)
                    {
                        LoadErrorMessage = _localization["APERTURE_FORM_UNAVAILABLE"];
                    }
                    return;
                }

                Form = form;
                OnPropertyChanged(nameof(UseDynamicForm));
                _logger.Info(
                    "[FeedbackPopupViewModel] LoadAsync — form loaded; Questions: {Count}",
                    form.Questions?.Count ?? 0);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                // Superseded — the newer load owns IsLoading; don't surface an error.
                _logger.Info("[FeedbackPopupViewModel] LoadAsync — canceled (superseded)");
            }
            catch (Exception ex)
            {
                _logger.Error("[FeedbackPopupViewModel] LoadAsync threw — {Message}", ex.Message);
                if (!hadForm && !token.IsCancellationRequested)
                {
                    LoadErrorMessage = _localization["APERTURE_FORM_UNAVAILABLE"];
                }
            }
            finally
            {
                // Only the load that still owns the token clears IsLoading, so a superseded
                // (canceled) load can't flip the spinner off while the new fetch is running.
                if (ReferenceEquals(_loadCts, cts))
                {
                    IsLoading = false;
                }
            }
        }

        #endregion

        #region Localization Handling

        private void OnLocalizationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _ = LoadAsync(forceReload: true);
        }

        /// <summary>
        /// Reduces the selected UI culture to its bare language code (no region,
        /// no script), defaulting to "en".
        /// </summary>
        private string ResolveApertureLocale()
        {
            var ui = _localization.Locale;
            if (string.IsNullOrWhiteSpace(ui))
            {
                return "en";
            }

            var parts = ui.Split(new[] { '-', '_' });
            return parts[0].ToLowerInvariant();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised after the customer submits the form successfully.
        /// </summary>
        public event EventHandler Submitted;

        #endregion

        #region Disposal

        public void Dispose()
        {
            _localization.PropertyChanged -= OnLocalizationChanged;
            _loadCts?.Cancel();
            _loadCts?.Dispose();
            _loadCts = null;
        }

        #endregion
    }
}
#endif
