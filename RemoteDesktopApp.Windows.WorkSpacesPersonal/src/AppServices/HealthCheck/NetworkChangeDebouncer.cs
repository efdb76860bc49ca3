/*
 * Turns bursts of OS network availability and address changes into a single
 * DebouncedNetworkChanged event. Each change cancels the pending timer and starts a new one, so
 * the event fires only after a full quiet window. For example, with a 500 ms window, changes at 0,
 * 300 and 600 ms raise the event once, at about 1100 ms. All timer state is swapped under one
 * lock, and after Stop any later change is discarded.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using HealthCheckConstants = RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants.HealthCheckConstants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;

/// <summary>
/// Listens for OS network availability and address changes and raises
/// <see cref="DebouncedNetworkChanged"/> once the debounce window has elapsed
/// without a further change.
/// </summary>
internal sealed class NetworkChangeDebouncer : INetworkChangeDebouncer, IDisposable
{
    private readonly TimeSpan _debounceWindow;
    private readonly ILogger _logger;
    private readonly object _lock = new();

    private CancellationTokenSource? _debounceCts;
    /// <summary>
    /// Start does not clear this flag, so once stopped an instance ignores all further changes.
    /// </summary>
    private bool _stopped;
    /// <summary>
    /// Timers created before Start link to the default token, so shutdown cannot cancel them; only
    /// a new change or CancelDebounce can.
    /// </summary>
    private CancellationToken _shutdownToken;

    public event Action? DebouncedNetworkChanged;

    public NetworkChangeDebouncer(ILogger logger)
        : this(HealthCheckConstants.DebounceWindow, logger) { }

    internal NetworkChangeDebouncer(TimeSpan debounceWindow, ILogger? logger = null)
    {
        _debounceWindow = debounceWindow;
        _logger = logger ?? LogManager.GetNullLogger();
    }

    public void Start(CancellationToken cancellationToken)
    {
        _shutdownToken = cancellationToken;
        // These are static OS events, so the handlers stay subscribed until Stop removes them.
        // Dispose reaches that through Stop.
        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
    }

    public void CancelDebounce()
    {
        lock (_lock)
        {
            CancelExistingDebounce();
        }
    }

    public void Stop()
    {
        lock (_lock)
        {
            _stopped = true;
            CancelExistingDebounce();
        }

        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
    }

    public void Dispose()
    {
        Stop();
    }

    internal void SimulateNetworkChange()
    {
        HandleNetworkChangeEvent();
    }

    private void OnNetworkChanged(object? sender, NetworkAvailabilityEventArgs e)
    {
        HandleNetworkChangeEvent();
    }

    private void OnNetworkAddressChanged(object? sender, EventArgs e)
    {
        HandleNetworkChangeEvent();
    }

    private void HandleNetworkChangeEvent()
    {
        CancellationToken token;

        lock (_lock)
        {
            if (_stopped)
            {
                _logger.Debug("[HealthCheck] Network change event received after stop, discarding");
                return;
            }

            _logger.Debug("[HealthCheck] Network change event received, restarting debounce timer ({Window}ms)",
                          _debounceWindow.TotalMilliseconds);
            CancelExistingDebounce();
            // Linking to the shutdown token lets app shutdown cancel a pending timer without
            // calling Stop.
            _debounceCts = CancellationTokenSource.CreateLinkedTokenSource(_shutdownToken);
            // The token is copied while the lock is held, so DebounceAsync never touches
            // _debounceCts, which a later change may dispose.
            token = _debounceCts.Token;
        }

        // Fire-and-forget is used here because DebounceAsync catches its own cancellation and
        // handler exceptions.
        _ = DebounceAsync(token);
    }

    private async Task DebounceAsync(CancellationToken token)
    {
        try
        {
            await Task.Delay(_debounceWindow, token).ConfigureAwait(false);
            _logger.Debug("[HealthCheck] Debounce window elapsed, raising DebouncedNetworkChanged");

            try
            {
                // Runs on a thread-pool thread after the delay. A throwing handler is logged, so
                // it cannot end the debouncer.
                DebouncedNetworkChanged?.Invoke();
            }
            catch (Exception ex)
            {
                _logger.Error("[HealthCheck] DebouncedNetworkChanged handler threw: {Error}", ex.Message);
            }
        }
        catch (OperationCanceledException)
        {
            _logger.Debug("[HealthCheck] Debounce timer cancelled (new event, CancelDebounce, or shutdown)");
        }
    }

    private void CancelExistingDebounce()
    {
        // Null when no timer is pending, which includes the first change and the state right after
        // a cancel.
        if (_debounceCts is null) return;

        // Cancel comes before Dispose, so the awaiting Task.Delay ends with
        // OperationCanceledException rather than firing the event.
        _debounceCts.Cancel();
        _debounceCts.Dispose();
        _debounceCts = null;
    }
}
