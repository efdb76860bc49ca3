/*
 * Backs the page shown after a stream ends. On navigation it reads the disconnect category,
 * registration code, workspace id and auth flags from the parameter dictionary, turns the category
 * into localized title and message text, and asks the remembered-username service whether
 * Reconnect should be allowed. It may also start a dispatcher timer whose tick sends the same
 * restart-sign-in message as the Back to login button. Each button records a menu-click metric,
 * then sends a messenger request or opens a help link. Language changes re-resolve the text for
 * the stored category until Dispose unhooks the handler; leaving the page or disposing stops any
 * pending timer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// ViewModel for the post-stream Disconnected page. Copy is driven by the inbound
/// <see cref="DisconnectReasonCategory"/>.
/// </summary>
public partial class DisconnectedViewModel : NavigationViewModelBase, IShellContentMetadata, IDisposable
{
    private readonly ILocalizationManager _localization;
    private readonly ILogger _logger;
    private readonly IMessenger _messenger;
    private readonly IRememberedUsernameService _rememberedUsernameService;
    private readonly IUrlLauncherService _urlLauncher;
    /// <summary>
    /// Optional; handed to MenuClickMetrics unchanged, so it may be null when no sink was supplied.
    /// </summary>
    private readonly IMetricsSink? _metricsSink;
    /// <summary>
    /// Null whenever no auto sign-out is pending; StopAutoSignOutTimer both stops and clears it, so
    /// at most one timer is live.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer? _autoSignOutTimer;

    [ObservableProperty] private string _registrationCode = string.Empty;
    /// <summary>
    /// Setting the id also raises change notification for HasWorkspaceResourceId, which is computed
    /// from it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWorkspaceResourceId))]
    private string _workspaceResourceId = string.Empty;
    [ObservableProperty] private string _title = string.Empty;
    [ObservableProperty] private string _message = string.Empty;
    /// <summary>
    /// Kept so the text can be re-resolved on a language change without the navigation parameters.
    /// </summary>
    [ObservableProperty] private DisconnectReasonCategory _category = DisconnectReasonCategory.Generic;
    [ObservableProperty] private bool _canReconnect;

    public bool ShowHero => false;
    public bool ShowChangeWorkspaceRow => true;
    /// <summary>
    /// Whitespace-only ids count as absent.
    /// </summary>
    public bool HasWorkspaceResourceId => !string.IsNullOrWhiteSpace(WorkspaceResourceId);

    public IRelayCommand ReconnectCommand { get; }
    public IRelayCommand BackToLoginCommand { get; }
    public IRelayCommand ChangeRegistrationCodeCommand { get; }
    public IRelayCommand NeedHelpCommand { get; }

    public DisconnectedViewModel(
        ILocalizationManager localization,
        IMessenger messenger,
        ILogger logger,
        IRememberedUsernameService rememberedUsernameService,
        IUrlLauncherService urlLauncher,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(messenger, nameof(messenger));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(rememberedUsernameService, nameof(rememberedUsernameService));
        ThrowIf.Argument.IsNull(urlLauncher, nameof(urlLauncher));

        _localization = localization;
        _messenger = messenger;
        _logger = logger;
        _rememberedUsernameService = rememberedUsernameService;
        _urlLauncher = urlLauncher;
        _metricsSink = metricsSink;

        // Reconnect can execute only while CanReconnect is true, which OnNavigatedTo sets from the
        // RememberMe probe.
        ReconnectCommand = new RelayCommand(OnReconnect, () => CanReconnect);
        BackToLoginCommand = new RelayCommand(OnBackToLogin);
        ChangeRegistrationCodeCommand = new RelayCommand(OnChangeRegistrationCode);
        NeedHelpCommand = new RelayCommand(OnNeedHelp);

        // The manager holds a reference to this handler until Dispose removes it.
        _localization.PropertyChanged += OnLocalizationChanged;
    }

    private void OnLocalizationChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // An empty name or the indexer name "Item[]" signals that every localized string may have
        // changed; other property changes are ignored.
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "Item[]")
        {
            var descriptor = DisconnectedCategoryDescriptors.For(Category);
            Title = _localization.GetString(descriptor.TitleKey);
            Message = _localization.GetString(descriptor.MessageKey);
        }
    }

    public void Dispose()
    {
        _localization.PropertyChanged -= OnLocalizationChanged;
        StopAutoSignOutTimer();
    }

    public override async Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // Category is advisory; a missing/invalid value falls through to Generic.
        var nextCategory = DisconnectReasonCategory.Generic;
        // Only a value already typed as DisconnectReasonCategory is accepted; a string or integer
        // with the same meaning falls back to Generic.
        if (parameters.TryGetValue("DisconnectReasonCategory", out var catObj)
            && catObj is DisconnectReasonCategory parsed)
        {
            nextCategory = parsed;
        }
        // Category is set before the text, so a later language change resolves against the same
        // category.
        Category = nextCategory;

        var descriptor = DisconnectedCategoryDescriptors.For(nextCategory);
        Title = _localization.GetString(descriptor.TitleKey);
        Message = _localization.GetString(descriptor.MessageKey);

        // Missing, non-string or whitespace values clear the code, so a value from an earlier
        // visit does not linger.
        if (parameters.TryGetValue("RegistrationCode", out var rc)
            && rc is string rcStr && !string.IsNullOrWhiteSpace(rcStr))
            RegistrationCode = rcStr;
        else
            RegistrationCode = string.Empty;

        if (parameters.TryGetValue("WorkspaceResourceId", out var wsId)
            && wsId is string wsIdStr && !string.IsNullOrWhiteSpace(wsIdStr))
            WorkspaceResourceId = wsIdStr;
        else
            WorkspaceResourceId = string.Empty;

        var isAuthExpired = false;
        // Each flag stays false unless present as a boxed bool.
        if (parameters.TryGetValue("IsAuthExpired", out var authVal) && authVal is bool authExpired)
            isAuthExpired = authExpired;

        var isFederatedAuth = false;
        if (parameters.TryGetValue("IsFederatedAuth", out var fedVal) && fedVal is bool fed)
            isFederatedAuth = fed;

        // Expired or federated sessions skip the RememberMe probe, so the page
        // offers sign-in instead of Reconnect.
        var value = false;
        // The probe is also skipped when no registration code is known, which leaves Reconnect
        // disabled.
        if (!isAuthExpired && !isFederatedAuth && !string.IsNullOrWhiteSpace(RegistrationCode))
        {
            try
            {
                // ConfigureAwait(true) resumes on the captured context, so the property sets,
                // command refresh and DispatcherTimer creation that follow stay on the calling UI
                // thread.
                value = await _rememberedUsernameService.IsRememberMeEnabled(RegistrationCode).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // A failed lookup counts as RememberMe off, so navigation still completes, with
                // Reconnect disabled.
                _logger.Warning("[Disconnected] Failed to read RememberMe for {RegCode}: {Error}", RegistrationCode, ex.Message);
                value = false;
            }
        }

        CanReconnect = value;
        // Needed because the generated CanReconnect setter does not refresh the command's
        // can-execute state by itself.
        ReconnectCommand.NotifyCanExecuteChanged();
        // Runs whether or not Reconnect is enabled; only the parameters and the expired flag
        // decide whether a timer starts.
        StartAutoSignOutTimerIfNeeded(parameters, isAuthExpired);

        _logger.Info("[Disconnected] Mounted, RegCode={RegCode}, ResourceId={ResourceId}, Category={Category}, IsAuthExpired={IsAuthExpired}, IsFederatedAuth={IsFederatedAuth}, CanReconnect={CanReconnect}",
            RegistrationCode, WorkspaceResourceId, Category, isAuthExpired, isFederatedAuth, CanReconnect);
    }

    public override Task OnNavigatedFrom()
    {
        // Stops any pending auto sign-out so it cannot fire after the user has left the page.
        StopAutoSignOutTimer();
        return Task.CompletedTask;
    }

    private void StartAutoSignOutTimerIfNeeded(Dictionary<string, object> parameters, bool isAuthExpired)
    {
        // Stopping first means a repeated navigation replaces the earlier timer instead of adding
        // a second one.
        StopAutoSignOutTimer();

        var nowUnixMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        var interval = AuthExpiryClassifier.ResolveAutoSignOutInterval(parameters, isAuthExpired, nowUnixMs);

        // No interval resolved: the timer stays off and the user is left on the page.
        if (interval == null)
        {
            return;
        }

        // A DispatcherTimer ticks on the dispatcher of the thread that created it, so the tick
        // handler can send UI messages directly.
        _autoSignOutTimer = new DispatcherTimer { Interval = interval.Value };
        _autoSignOutTimer.Tick += OnAutoSignOutTick;
        _autoSignOutTimer.Start();

        // Only the log text differs between the branches; the timer is already running in both.
        if (isAuthExpired)
        {
            _logger.Info("[Disconnected] Token already expired — auto sign-out scheduled immediately");
        }
        else
        {
            _logger.Info("[Disconnected] Auto sign-out scheduled in {Ms}ms", (long)interval.Value.TotalMilliseconds);
        }
    }

    private void StopAutoSignOutTimer()
    {
        if (_autoSignOutTimer == null)
        {
            return;
        }

        _autoSignOutTimer.Stop();
        // Unhooking the handler as well as stopping the timer means a discarded timer can no
        // longer call back into this instance.
        _autoSignOutTimer.Tick -= OnAutoSignOutTick;
        _autoSignOutTimer = null;
    }

    private void OnAutoSignOutTick(object? sender, EventArgs e)
    {
        // The timer is stopped on its first tick, so sign-out is requested once, not on every
        // interval.
        StopAutoSignOutTimer();
        _logger.Info("[Disconnected] Auto sign-out fired — routing to login");
        _messenger.Send(RequestRestartSignInMessage.Instance);
    }

    private void OnReconnect()
    {
        // The metric is emitted before the message is sent, so the click is counted even if
        // handling it later fails.
        MenuClickMetrics.Emit(_metricsSink, "Reconnect");
        _logger.Info("[Disconnected] Reconnect requested");
        _messenger.Send(RequestReconnectMessage.Instance);
    }

    private void OnBackToLogin()
    {
        MenuClickMetrics.Emit(_metricsSink, "BackToLogin");
        _logger.Info("[Disconnected] Back to login requested");
        // Sends the same message as the auto sign-out tick, so both paths leave the page the same
        // way.
        _messenger.Send(RequestRestartSignInMessage.Instance);
    }

    private void OnChangeRegistrationCode()
    {
        MenuClickMetrics.Emit(_metricsSink, "ChangeRegistration");
        _logger.Info("[Disconnected] Change registration code requested");
        _messenger.Send(RequestChangeRegistrationCodeMessage.Instance);
    }

    private void OnNeedHelp()
    {
        MenuClickMetrics.Emit(_metricsSink, "OpenHelp");
        // Launcher exceptions are logged and swallowed, so a failed open leaves the page usable.
        try
        {
            _urlLauncher.TryOpenUrl(
                "https://docs.example/workspaces/userguide/windows-client.html",
                UrlScheme.Any);
        }
        catch (Exception ex)
        {
            _logger.Warning("[Disconnected] Failed to open help URL: {Error}", ex.Message);
        }
    }
}
