using System.ComponentModel;
using System.Globalization;
using System.Windows.Threading;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// Connection progress overlay ViewModel. Receives connection status
/// messages from the application layer (via <see cref="ConnectionStatusMessage"/>
/// broadcast through <see cref="IMessenger"/>) and updates the progress
/// overlay UI with ring, elapsed time, and status text.
/// </summary>
public partial class ConnectionProgressViewModel : NavigationViewModelBase, IRecipient<ConnectionStatusMessage>, IShellContentMetadata
{
    private readonly ILocalizationManager _localization;
    private readonly ILogger _logger;
    private readonly IMessenger _messenger;
    private readonly IMetricsSink? _metricsSink;
    private readonly Dispatcher _dispatcher;
    private bool _isDeactivated;
    private string _lastStatusKey = "StartingWorkSpace";

    private CancellationTokenSource? _cts;
    private bool _cancelSignalled;

    private DispatcherTimer? _elapsedTimer;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ElapsedText))]
    private int _elapsedSeconds;

    public bool ShowHero => false;
    public bool ShowChangeWorkspaceRow => false;

    public string ElapsedText =>
        string.Format(CultureInfo.CurrentCulture,
            _localization.GetString("CONNECTION_ELAPSED_FORMAT"),
            ElapsedSeconds);

    [ObservableProperty]
    private string _connectionStatusText = string.Empty;

    [ObservableProperty]
    private bool _isCancelVisible = true;

    [ObservableProperty]
    private bool _isElapsedVisible = true;

    public ConnectionProgressViewModel(
        ILocalizationManager localization,
        IMessenger messenger,
        ILogger logger,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(messenger, nameof(messenger));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        _localization = localization;
        _messenger = messenger;
        _logger = logger;
        _metricsSink = metricsSink;
        // Falls back to the constructing thread's dispatcher when no WPF Application exists;
        // Receive marshals status messages onto this dispatcher.
        _dispatcher = System.Windows.Application.Current?.Dispatcher
            ?? Dispatcher.CurrentDispatcher;

        // Status strings re-resolve on every LocalizationManager swap, so
        // changing the language while the overlay is visible still flips
        // the connect/setup/disconnect copy without restarting the launch.
        _connectionStatusText = _localization.GetString("CONNECTION_SETTING_UP");
        _messenger.Register<ConnectionStatusMessage>(this);
        PropertyChangedEventManager.AddHandler(
            _localization,
            OnLocalizationChanged,
            string.Empty);
    }

    // Re-resolve the visible status copy and the elapsed-seconds suffix
    // against the freshly-swapped dictionary. PropertyChangedEventManager
    // holds only a weak reference, so we don't need an explicit teardown.
    private void OnLocalizationChanged(object? sender, PropertyChangedEventArgs e)
    {
        // An empty name or "Item[]" signals an indexer or whole-object change; other property
        // notifications from the manager do not touch the strings and are ignored.
        if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != "Item[]")
        {
            return;
        }

        // _lastStatusKey keeps the raw key, not the rendered text, so the copy can be
        // re-translated at any time.
        ConnectionStatusText = ResolveStatusText(_lastStatusKey);
        OnPropertyChanged(nameof(ElapsedText));
    }

    // Maps a status key onto the localized phrase the user sees.
    // Unknown keys flow through as the literal key.
    private string ResolveStatusText(string statusKey)
    {
        switch (statusKey)
        {
            case "StartingWorkSpace":
                return _localization.GetString("CONNECTION_SETTING_UP");
            case "ConnectingWorkSpace":
                return _localization.GetString("CONNECTION_CONNECTING");
            case "DisconnectingWorkSpace":
                return _localization.GetString("CONNECTION_DISCONNECTING");
            case "StreamingHandoff":
                // Blank the copy out so the last frame doesn't flash a stale
                // "setting up…" while the streaming pane takes over.
                return string.Empty;
            default:
                // Falling through to the key itself means an unmapped status still shows something
                // rather than a blank line.
                return statusKey;
        }
    }

    public override Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        // Reset on every arrival so an instance reused for a second launch accepts messages and
        // cancel clicks again.
        _isDeactivated = false;
        _cancelSignalled = false;
        // Only a reused instance is unregistered here; its status and visibility start over, while
        // a new instance keeps any status that arrived before this call.
        if (!_messenger.IsRegistered<ConnectionStatusMessage>(this))
        {
            _messenger.Register<ConnectionStatusMessage>(this);
            _lastStatusKey = "StartingWorkSpace";
            ConnectionStatusText = ResolveStatusText(_lastStatusKey);
            IsCancelVisible = true;
            IsElapsedVisible = true;
        }
        // The source is optional; without a "Cts" entry the Cancel button only logs a warning.
        if (parameters.TryGetValue("Cts", out var ctsObj)
            && ctsObj is CancellationTokenSource cts)
        {
            _cts = cts;
        }
        StartElapsedTimer();
        _logger.Info(
            "[ConnectionProgress] Navigated to connection progress view (cancellable: {Cancellable})",
            _cts != null);
        return Task.CompletedTask;
    }

    // Fires after the shell swaps in the next content. The overlay is gone
    // by now, so remove the broadcast receiver — otherwise any late status
    // message could repaint a destroyed control.
    public override Task OnNavigatedFrom()
    {
        _isDeactivated = true;
        _messenger.Unregister<ConnectionStatusMessage>(this);
        StopElapsedTimer();
        // The source is dropped, not disposed, here; disposal is left to whoever passed it in.
        _cts = null;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void Cancel()
    {
        MenuClickMetrics.Emit(_metricsSink, "CancelConnection");
        // The latch keeps repeated clicks from calling Cancel more than once on the same source.
        if (_cancelSignalled)
        {
            _logger.Info("[ConnectionProgress] User cancelled connection — already signalled, ignoring repeat click");
            return;
        }
        if (_cts == null)
        {
            _logger.Warning("[ConnectionProgress] User cancelled connection — but no cancellation source is wired, click is a no-op");
            return;
        }
        _logger.Info("[ConnectionProgress] User cancelled connection — signalling cancellation token");
        try
        {
            _cts.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // The source was disposed between our null-check and Cancel();
            // cancellation is best-effort.
        }
        // Latch after the Cancel call and release the source.
        _cancelSignalled = true;
        _cts = null;
    }

    public void Receive(ConnectionStatusMessage message)
    {
        if (!_dispatcher.CheckAccess())
        {
            // InvokeAsync queues the work, so this call can run after OnNavigatedFrom;
            // HandleStatusMessage checks _isDeactivated for that case.
            _dispatcher.InvokeAsync(() => HandleStatusMessage(message));
            return;
        }
        HandleStatusMessage(message);
    }

    private void HandleStatusMessage(ConnectionStatusMessage message)
    {
        // Messages already queued on the dispatcher can still be delivered
        // after Unregister runs. Drop them here so a late
        // "StartingWorkSpace" message can't resurrect the timer or repaint
        // the ring after the overlay has been swapped out.
        if (_isDeactivated)
        {
            _logger.Info(
                "[ConnectionProgress] Ignoring status '{Status}' delivered after teardown",
                message.Value);
            return;
        }
        var status = message.Value;
        _lastStatusKey = status;
        ConnectionStatusText = ResolveStatusText(status);

        // Cancel is offered only during the starting phase; any later status, including an
        // unmapped one, hides it.
        IsCancelVisible = status == "StartingWorkSpace";
        var hideElapsed = status == "StreamingHandoff"
            || status == "DisconnectingWorkSpace";
        IsElapsedVisible = !hideElapsed;
        if (hideElapsed)
        {
            StopElapsedTimer();
        }
        else if (status == "StartingWorkSpace")
        {
            StartElapsedTimer();
        }

        _logger.Info("[ConnectionProgress] Status updated: {Status}", status);
    }

    private void StartElapsedTimer()
    {
        // Stopping first unhooks any previous timer, so two timers never tick into ElapsedSeconds
        // at once.
        StopElapsedTimer();
        ElapsedSeconds = 0;
        _elapsedTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _elapsedTimer.Tick += OnElapsedTick;
        _elapsedTimer.Start();
    }

    private void OnElapsedTick(object? sender, EventArgs e)
    {
        ElapsedSeconds++;
    }

    private void StopElapsedTimer()
    {
        if (_elapsedTimer is null) return;
        _elapsedTimer.Stop();
        // Removing the handler keeps a stopped timer from reaching this view model through its
        // Tick delegate.
        _elapsedTimer.Tick -= OnElapsedTick;
        _elapsedTimer = null;
    }
}
