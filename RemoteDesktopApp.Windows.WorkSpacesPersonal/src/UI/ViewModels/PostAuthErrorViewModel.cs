/*
 * Shows a post-authentication error page built from a WorkflowError. ApplyError looks up the
 * descriptor for the error's category. It fills in the localized title, message and button texts,
 * and resolves the primary and secondary recovery actions through the injected resolver.
 * OnNavigatedTo applies the error passed under the "WorkflowError" key, or a Generic error when
 * there is none, and a language change re-applies the last error so the texts follow the new
 * language. The button commands run the resolved action, and an action that navigates away sets a
 * loading flag that disables both buttons. Dispose removes the handler from the localization
 * manager's PropertyChanged event.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.PostAuthRecovery;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Workflows;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Reusable error-terminal view used after successful authentication when a user-actionable failure
/// occurs.
///
/// The view shows a title, message, optional error code, one or two buttons and a help link.
/// Which buttons, labels and actions appear is driven by a
/// <see cref="WorkflowErrorCategory"/> supplied via <c>OnNavigatedTo</c> parameters.
/// </summary>
public partial class PostAuthErrorViewModel : NavigationViewModelBase, IShellContentMetadata, IDisposable
{
    private readonly ILocalizationManager _localization;
    private readonly ILogger _logger;
    private readonly IUrlLauncherService _urlLauncher;
    private readonly PostAuthRecovery.IPostAuthRecoveryActionResolver _recoveryResolver;
    private readonly IMetricsSink? _metricsSink;

    // Actions resolved for the currently applied error.
    private PostAuthRecovery.IPostAuthRecoveryAction _primary;
    private PostAuthRecovery.IPostAuthRecoveryAction _secondary;

    // Tracks the last-applied error so OnLocalizationChanged can re-render if the parent shell swaps
    // language while this page is still active.
    private WorkflowError? _currentError;

    /// <summary>
    /// Set only when the primary action navigates away, and nothing in this class clears it, so
    /// once set both commands stay disabled for this instance.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLoading))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryCommand))]
    [NotifyCanExecuteChangedFor(nameof(SecondaryCommand))]
    private bool _isPrimaryLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLoading))]
    [NotifyCanExecuteChangedFor(nameof(PrimaryCommand))]
    [NotifyCanExecuteChangedFor(nameof(SecondaryCommand))]
    private bool _isSecondaryLoading;

    /// <inheritdoc />
    public bool ShowHero => false;

    /// <inheritdoc />
    public bool ShowChangeWorkspaceRow => true;

    /// <summary>
    /// A code that is only whitespace counts as absent, so the code row stays hidden.
    /// </summary>
    public bool HasErrorCode => !string.IsNullOrWhiteSpace(ErrorCode);

    /// <summary>
    /// A button is shown only when its localized text is not blank, so a descriptor without a
    /// button key hides that button.
    /// </summary>
    public bool HasPrimaryAction => !string.IsNullOrWhiteSpace(PrimaryButtonText);

    public bool HasSecondaryAction => !string.IsNullOrWhiteSpace(SecondaryButtonText);

    public bool IsLoading => IsPrimaryLoading || IsSecondaryLoading;

    /// <summary>
    /// Backed by a plain field rather than an observable property, so ApplyError raises the change
    /// notification for it by hand.
    /// </summary>
    public PostAuthRecoveryKind PrimaryAction => _primary.Kind;

    public PostAuthRecoveryKind SecondaryAction => _secondary.Kind;

    public IRelayCommand PrimaryCommand { get; }
    public IRelayCommand SecondaryCommand { get; }
    public IRelayCommand NeedHelpCommand { get; }

    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string _message = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasErrorCode))]
    private string _errorCode = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPrimaryAction))]
    private string _primaryButtonText = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSecondaryAction))]
    private string _secondaryButtonText = string.Empty;

    public PostAuthErrorViewModel(
        ILocalizationManager localization,
        ILogger logger,
        IUrlLauncherService urlLauncher,
        PostAuthRecovery.IPostAuthRecoveryActionResolver recoveryResolver,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(urlLauncher, nameof(urlLauncher));
        ThrowIf.Argument.IsNull(recoveryResolver, nameof(recoveryResolver));

        _localization = localization;
        _logger = logger;
        _urlLauncher = urlLauncher;
        _recoveryResolver = recoveryResolver;
        _metricsSink = metricsSink;

        // Start with the None actions so the actions are never null before OnNavigatedTo resolves a real error.
        _primary = recoveryResolver.Resolve(PostAuthRecoveryKind.None);
        _secondary = recoveryResolver.Resolve(PostAuthRecoveryKind.None);

        // The CanExecute check reads IsLoading; the NotifyCanExecuteChangedFor attributes on both
        // loading flags make the buttons query it again.
        PrimaryCommand = new RelayCommand(ExecutePrimaryAction, () => !IsLoading);
        SecondaryCommand = new RelayCommand(ExecuteSecondaryAction, () => !IsLoading);
        NeedHelpCommand = new RelayCommand(OpenHelpLink);

        // While this handler is attached, the localization manager holds a reference to this
        // instance until Dispose runs.
        _localization.PropertyChanged += OnLocalizationChanged;
    }

    private void OnLocalizationChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only a null or empty property name, or the indexer name "Item[]", counts as a change of
        // strings; other property changes are ignored, as is any change that arrives before the
        // first ApplyError.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Item[]")
        {
            if (_currentError is not null)
            {
                ApplyError(_currentError);
            }
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        _localization.PropertyChanged -= OnLocalizationChanged;
    }

    /// <inheritdoc />
    public override Task OnNavigatedTo(Dictionary<string, object>? parameters)
    {
        // The payload must be a WorkflowError stored under exactly this key; a value of another
        // type falls through to the Generic error.
        if (parameters is not null
            && parameters.TryGetValue("WorkflowError", out var raw)
            && raw is WorkflowError error)
        {
            ApplyError(error);
        }
        else
        {
            // Fall back to generic error so the page is never blank if invoked without a payload.
            ApplyError(new WorkflowError(WorkflowErrorCategory.Generic));
        }

        // Logged after ApplyError, so it reports the resolved action kinds and the final code.
        _logger.Info("[PostAuthError] Mounted with primary={Primary}, secondary={Secondary}, code={Code}",
            _primary.Kind, _secondary.Kind, ErrorCode);
        return Task.CompletedTask;
    }

    private void ApplyError(WorkflowError error)
    {
        // Stored first so that a later language change re-applies this same error.
        _currentError = error;
        // A null broker code becomes an empty string, which hides the code row through
        // HasErrorCode.
        ErrorCode = error.BrokerErrorCode ?? string.Empty;

        PostAuthErrorCategoryDescriptor descriptor = PostAuthErrorCategoryDescriptors.For(error.Category);

        Title = _localization.GetString(descriptor.TitleKey);
        Message = _localization.GetString(descriptor.MessageKey);
        // A descriptor with no key gives empty text, which hides the button through
        // HasPrimaryAction or HasSecondaryAction.
        PrimaryButtonText = string.IsNullOrEmpty(descriptor.PrimaryButtonKey) ? string.Empty : _localization.GetString(descriptor.PrimaryButtonKey);
        SecondaryButtonText = descriptor.SecondaryButtonKey is null ? string.Empty : _localization.GetString(descriptor.SecondaryButtonKey);

        // Replaces the None actions that the constructor set, so the buttons now run the recovery
        // for this category.
        _primary = _recoveryResolver.Resolve(descriptor.PrimaryAction);
        _secondary = _recoveryResolver.Resolve(descriptor.SecondaryAction);

        OnPropertyChanged(nameof(PrimaryAction));
        OnPropertyChanged(nameof(SecondaryAction));
    }

    private void OpenHelpLink()
    {
        // Emitted before the launch attempt, so the click is counted even if opening the page
        // fails.
        MenuClickMetrics.Emit(_metricsSink, "OpenHelp");
        // Exceptions from the launcher are logged as a warning and not rethrown, so a failed
        // launch does not escape the command; the result of TryOpenUrl is not checked.
        try
        {
            _urlLauncher.TryOpenUrl("https://help.example/userguide/desktop-client.html", UrlScheme.Https);
        }
        catch (Exception ex)
        {
            _logger.Warning("[PostAuthError] Failed to open help URL: {Error}", ex.Message);
        }
    }

    private void ExecutePrimaryAction()
    {
        // Repeats the CanExecute check, because Execute can still be called directly while a
        // navigating action is in progress.
        if (IsLoading)
        {
            return;
        }

        _logger.Info("[PostAuthError] Executing primary recovery action: {Action}", _primary.Kind);
        // Only an action that leaves the page locks the buttons, so an action that stays on the
        // page leaves both buttons enabled for another try. The flag is set before Execute, so a
        // second click during Execute is refused.
        if (_primary.NavigatesAway)
        {
            IsPrimaryLoading = true;
        }

        _primary.Execute();
    }

    private void ExecuteSecondaryAction()
    {
        if (IsLoading)
        {
            return;
        }

        // Works like the primary path, but sets IsSecondaryLoading, which also disables the
        // primary command.
        _logger.Info("[PostAuthError] Executing secondary recovery action: {Action}", _secondary.Kind);
        if (_secondary.NavigatesAway)
        {
            IsSecondaryLoading = true;
        }

        _secondary.Execute();
    }
}
