/*
 * Drives a browser sign-in step. Navigation supplies a completion source and an SSO auth method.
 * The sign-in command opens the method's URL externally, then starts a five-minute countdown on a
 * dispatcher timer and a secure named-pipe server built from the OAuth state. Details arriving
 * over the pipe are moved onto the UI thread, the pipe and timer are torn down, and the completion
 * source is resolved with those details. Timeout, cancel, navigating away and the flow's
 * cancellation token all call the same CleanupPipeServer and StopCountdown pair.
 */
using System.Web;
using System.Windows;
using System.Windows.Threading;
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Localization;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Mvvm;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using EUCRemoteDesktopLib.Models.WsBroker;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels;

/// <summary>
/// ViewModel for the SSO authentication wizard page.
/// Shows a "Continue in Browser" button that opens the authorization URL externally,
/// and waits for the authentication details to arrive via a named pipe.
/// </summary>
public partial class SsoAuthViewModel : NavigationViewModelBase, IShellContentMetadata
{
    /// <summary>
    /// Starting value of RemainingSeconds; each one-second tick subtracts one, so the timeout error
    /// appears after about 300 ticks.
    /// </summary>
    private const int TimeoutSeconds = 300; // 5 minutes

    private readonly IUrlLauncherService _urlLauncher;
    private readonly ILogger _logger;
    private readonly ILocalizationManager _localization;
    private readonly IMessenger _messenger;
    private readonly IMetricsSink? _metricsSink;

    [ObservableProperty]
    private bool _isSigningIn;

    [ObservableProperty]
    private bool _isProcessingAuth;

    [ObservableProperty]
    private bool _isWaitingForBrowser;

    [ObservableProperty]
    private int _remainingSeconds;

    [ObservableProperty]
    private bool _hasError;

    [ObservableProperty]
    private string? _errorMessage;

    public bool ShowHero => true;

    public bool ShowChangeWorkspaceRow => true;

    // True while not waiting for the browser, not showing an error and not processing the result.
    public bool IsInitialState => !IsWaitingForBrowser && !HasError && !IsProcessingAuth;

    /// <summary>
    /// Minutes are unpadded and seconds are padded to two digits, so 125 shows as "2:05" and 300 as
    /// "5:00".
    /// </summary>
    public string RemainingTimeDisplay => $"{RemainingSeconds / 60}:{RemainingSeconds % 60:D2}";

    /// <summary>
    /// Owned by the caller, which awaits it; it is resolved with the received details, or with null
    /// when State or URL is missing.
    /// </summary>
    private TaskCompletionSource<SSOAuthenticationDetails>? _tcs;
    private SSOAuthenticationMethod? _authMethod;
    private ISecureNamedPipeServer<SSOAuthenticationDetails, bool>? _pipeServer;
    private DispatcherTimer? _countdownTimer;
    /// <summary>
    /// Cancels the background StartAsync loop; it is swapped to null atomically during cleanup.
    /// </summary>
    private CancellationTokenSource? _pipeCts;
    /// <summary>
    /// Holds the hook on the caller's cancellation token so cleanup can unhook it and it does not
    /// fire later.
    /// </summary>
    private CancellationTokenRegistration? _ctRegistration;

    public SsoAuthViewModel(
        IUrlLauncherService urlLauncher,
        ILogger logger,
        ILocalizationManager localization,
        IMessenger messenger,
        IMetricsSink? metricsSink = null)
    {
        ThrowIf.Argument.IsNull(urlLauncher, nameof(urlLauncher));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        ThrowIf.Argument.IsNull(localization, nameof(localization));
        ThrowIf.Argument.IsNull(messenger, nameof(messenger));

        _urlLauncher = urlLauncher;
        _logger = logger;
        _localization = localization;
        _messenger = messenger;
        _metricsSink = metricsSink;

        SignInCommand = new RelayCommand(OnSignInClicked, CanSignIn);
        CancelCommand = new RelayCommand(OnCancel);
        TryAgainCommand = new RelayCommand(OnTryAgain);
    }

    public IRelayCommand SignInCommand { get; }

    public IRelayCommand CancelCommand { get; }

    public IRelayCommand TryAgainCommand { get; }

    /// <summary>
    /// The OAuth state value from the authorization URL.
    /// </summary>
    internal string? State => _authMethod?.State;

    public override Task OnNavigatedTo(Dictionary<string, object> parameters)
    {
        ThrowIf.Argument.IsNull(parameters, nameof(parameters));

        // Indexing throws KeyNotFoundException when "Tcs" or "AuthMethod" is absent, and the casts
        // throw when a value has another type.
        _tcs = (TaskCompletionSource<SSOAuthenticationDetails>)parameters["Tcs"];
        _authMethod = (SSOAuthenticationMethod)parameters["AuthMethod"];

        ThrowIf.Argument.IsNull(_tcs, nameof(_tcs));
        ThrowIf.Argument.IsNull(_authMethod, nameof(_authMethod));

        // When State is blank it falls back to the URL's query; for example, a URL ending
        // "?state=abc" gives State "abc". This writes into the caller's auth method object.
        if (string.IsNullOrWhiteSpace(_authMethod.State))
        {
            // State can be determined from the URL, create it from the URL if it wasn't provided.
            if (string.IsNullOrWhiteSpace(_authMethod.Url))
            {
                _logger.Warning("Both State and URL are empty on SSOAuthenticationMethod — cannot proceed with SSO authentication");
            }
            else
            {
                _authMethod.State = ExtractStateFromUrl(_authMethod.Url);
                if (string.IsNullOrWhiteSpace(_authMethod.State))
                {
                    _logger.Warning("State could not be extracted from the authorization URL — SSO authentication may fail");
                }
            }
        }

        // An optional error string puts the page straight into the error state, but the flow
        // continues and Try again can still open the URL.
        if (parameters.TryGetValue("Error", out var errorObj) && errorObj is string error)
        {
            HasError = true;
            ErrorMessage = error;
        }

        if (string.IsNullOrWhiteSpace(_authMethod.State) || string.IsNullOrWhiteSpace(_authMethod.Url))
        {
            // We'll never get a callback from the browser with this state, so cancel the SSO auth flow.
            _logger.Error("SSO authentication cannot proceed — missing State or URL on auth method");
            // Resolves with null so the awaiting caller does not wait for a callback that cannot
            // arrive; TrySetResult does nothing if the source is already completed. Refreshing
            // CanExecute disables sign-in, because CanSignIn is now false.
            _ = _tcs.TrySetResult(null!);
            SignInCommand.NotifyCanExecuteChanged();
        }

        // Hook into the cancellation token so we clean up when the whole auth flow is cancelled (e.g. user closes the app).
        if (parameters.TryGetValue("CancellationToken", out var ctObj) && ctObj is CancellationToken ct)
        {
            // Only tears down the pipe and timer; it neither resets the view flags nor resolves
            // the completion source.
            _ctRegistration = ct.Register(() =>
            {
                CleanupPipeServer();
                StopCountdown();
            });
        }

        return Task.CompletedTask;
    }

    public override Task OnNavigatedFrom()
    {
        CleanupPipeServer();
        StopCountdown();
        return Task.CompletedTask;
    }

    private bool CanSignIn() => !IsSigningIn && !string.IsNullOrWhiteSpace(_authMethod?.Url) && !string.IsNullOrWhiteSpace(_authMethod?.State);

    private void OnSignInClicked()
    {
        MenuClickMetrics.Emit(_metricsSink, "SsoSignIn");
        OnSignIn();
    }

    private void OnSignIn()
    {
        // OnTryAgain calls this directly, bypassing the command's CanExecute, so the guard is
        // repeated here.
        if (!CanSignIn()) return;

        // Set before launching the browser so a second click is disabled while the launch is in
        // progress.
        IsSigningIn = true;
        SignInCommand.NotifyCanExecuteChanged();

        // If the launch fails, the flags revert and neither the countdown nor the pipe server is
        // started.
        if (!_urlLauncher.TryOpenUrl(_authMethod!.Url!))
        {
            _logger.Warning("Failed to launch browser for SSO auth URL");
            IsSigningIn = false;
            SignInCommand.NotifyCanExecuteChanged();
            return;
        }

        IsWaitingForBrowser = true;
        StartCountdown();
        StartPipeServer();
    }

    /// <summary>
    /// Returns the page to its initial state. ErrorMessage is left as it is, and the completion
    /// source is not resolved, so the caller keeps waiting.
    /// </summary>
    private void OnCancel()
    {
        CleanupPipeServer();
        StopCountdown();
        IsSigningIn = false;
        IsWaitingForBrowser = false;
        HasError = false;
        SignInCommand.NotifyCanExecuteChanged();
    }

    private void OnTryAgain()
    {
        // Reset error state and re-open URL
        MenuClickMetrics.Emit(_metricsSink, "SsoRetry");
        HasError = false;
        ErrorMessage = null;
        OnSignIn();
    }

    /// <summary>
    /// Used on timeout; it stops the pipe and timer before switching to the error state so that no
    /// late callback or tick follows.
    /// </summary>
    private void ShowError(string message)
    {
        CleanupPipeServer();
        StopCountdown();

        IsWaitingForBrowser = false;
        IsSigningIn = false;
        HasError = true;
        ErrorMessage = message;
        SignInCommand.NotifyCanExecuteChanged();
    }

    private void StartPipeServer()
    {
        var state = _authMethod!.State;
        _pipeCts = new CancellationTokenSource();
        var token = _pipeCts.Token;

        _pipeServer = new SecureNamedPipeServer<SSOAuthenticationDetails, bool>(
            state!,
            OnSsoDetailsReceived,
            _logger);

        _pipeServer.ServerStarted += () => _logger.Info("SSO pipe server listening");
        // StartAsync runs on a thread-pool thread. Cancellation is logged as info; any other
        // exception is logged and swallowed, so the countdown keeps running until it times out.
        _ = Task.Run(async () =>
        {
            try
            {
                await _pipeServer.StartAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                _logger.Info("SSO pipe server was cancelled");
            }
            catch (Exception ex)
            {
                _logger.Error("SSO pipe server failed: {ErrorMessage}", ex.Message);
            }
        });
    }

    /// <summary>
    /// The pipe server may call this from a background thread, so work is marshalled with Invoke,
    /// which blocks until ProcessSsoDetails finishes. When there is no WPF Application, it runs
    /// inline. The reply to the client is always true.
    /// </summary>
    internal Task<bool> OnSsoDetailsReceived(SSOAuthenticationDetails details)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher is not null && !dispatcher.CheckAccess())
        {
            dispatcher.Invoke(() => ProcessSsoDetails(details));
        }
        else
        {
            ProcessSsoDetails(details);
        }

        return Task.FromResult(true);
    }

    private void ProcessSsoDetails(SSOAuthenticationDetails details)
    {
        // Tears down the pipe and timer first, so neither a second callback nor a later tick can
        // change the state after success.
        CleanupPipeServer();
        StopCountdown();

        IsProcessingAuth = true;

        IsWaitingForBrowser = false;

        // Bring the auth window back to the foreground after the browser redirect completes.
        _messenger.Send(new BringWindowToFrontMessage());

        // Completes the caller's await with the details; this has no effect if the source was
        // already resolved, for example with null in OnNavigatedTo.
        _tcs!.TrySetResult(details);
    }

    private void CleanupPipeServer()
    {
        _ctRegistration?.Dispose();
        _ctRegistration = null;

        // Interlocked.Exchange lets only one caller cancel and dispose each object, because
        // cleanup can also run on the cancellation token's thread.
        var cts = Interlocked.Exchange(ref _pipeCts, null);
        cts?.Cancel();
        cts?.Dispose();

        var server = Interlocked.Exchange(ref _pipeServer, null);
        server?.Stop();
        server?.Dispose();
    }

    private void StartCountdown()
    {
        RemainingSeconds = TimeoutSeconds;
        // The DispatcherTimer ticks on the thread that created it, so the property changes in
        // OnCountdownTick happen there.
        _countdownTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _countdownTimer.Tick += OnCountdownTick;
        _countdownTimer.Start();
    }

    private void OnCountdownTick(object? sender, EventArgs e)
    {
        RemainingSeconds--;
        // ShowError stops the timer, so the timeout error is raised once; the "<=" test also
        // covers a value that is already at zero or below.
        if (RemainingSeconds <= 0)
        {
            ShowError(_localization.GetString("SSO_AUTH_TIMEOUT_ERROR"));
        }
    }

    private void StopCountdown()
    {
        _countdownTimer?.Stop();
        _countdownTimer = null;
    }

    /// <summary>
    /// Returns null for a null, relative or malformed URL (the Uri constructor throws) and when the
    /// query has no "state" parameter.
    /// </summary>
    internal static string? ExtractStateFromUrl(string? url)
    {
        try
        {
            var uri = new Uri(url!);
            var query = HttpUtility.ParseQueryString(uri.Query);
            return query.Get("state");
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// These partial hooks, generated for the observable fields, raise change notifications for the
    /// derived IsInitialState and RemainingTimeDisplay properties.
    /// </summary>
    partial void OnIsProcessingAuthChanged(bool value) => OnPropertyChanged(nameof(IsInitialState));

    partial void OnIsWaitingForBrowserChanged(bool value) => OnPropertyChanged(nameof(IsInitialState));

    partial void OnRemainingSecondsChanged(int value) => OnPropertyChanged(nameof(RemainingTimeDisplay));

    partial void OnHasErrorChanged(bool value) => OnPropertyChanged(nameof(IsInitialState));
}
