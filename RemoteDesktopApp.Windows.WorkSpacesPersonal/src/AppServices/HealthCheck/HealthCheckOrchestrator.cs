/*
 * Runs health check cycles in a background loop and restarts that loop early when something
 * requests a fresh cycle. StartAsync seeds the registration code from the store, registers for
 * three messenger messages, subscribes to the debouncer and starts the loop. Messages and
 * debounced network changes all funnel into RequestCycle, which records the trigger and cancels
 * the loop's current wait token. The loop then wakes, reads the new trigger and token under the
 * same lock, and runs the executor again. Stop cancels everything, and Dispose also unregisters
 * and waits briefly for the loop to finish.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;
using HealthCheckConstants = RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants.HealthCheckConstants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck;

/// <summary>
/// Singleton lifecycle manager for the background health check service.
/// Owns the debouncer, the background execution loop, and the fire-and-forget
/// path used by connection failures and UI refresh requests. Reads the current
/// registration code from <see cref="IRegistrationStore"/> so every cycle uses
/// the same source of truth as every other layer.
/// </summary>
internal sealed class HealthCheckOrchestrator : IHealthCheckOrchestrator,
                                                 IRecipient<HealthCheckRequestMessage>,
                                                 IRecipient<RegistrationCompletedMessage>,
                                                 IRecipient<WorkspaceSwitchedMessage>
{
    private readonly IHealthCheckCycleExecutor _executor;
    private readonly INetworkChangeDebouncer _debouncer;
    private readonly IMessenger _messenger;
    private readonly IRegistrationStore _registrationStore;
    private readonly ILogger _logger;
    private readonly TimeSpan _periodicInterval;

    /// <summary>
    /// Guards the hand-off of _nextTrigger and _loopCts between RequestCycle and the loop, so the
    /// loop never pairs a new trigger with an already-cancelled token.
    /// </summary>
    private readonly object _loopLock = new();

    // Stored after a user-initiated register/switch so subsequent cycles target
    // the right registration. Started empty; refreshed in StartAsync from the store.
    private volatile string? _currentRegistrationCode;

    /// <summary>
    /// Linked to the caller's token in StartAsync, so either Stop or the caller's cancellation ends
    /// the loop and the debouncer.
    /// </summary>
    private CancellationTokenSource? _shutdownCts; // app shutdown — never replaced after Start()
    /// <summary>
    /// Cancelling this wakes the loop from an executor run or a periodic wait; it is linked to the
    /// shutdown source, so shutdown cancels it too.
    /// </summary>
    private CancellationTokenSource? _loopCts;     // per-backoff-wait, replaced on RequestCycle
    private Task? _backgroundLoop;
    private volatile TriggerSource _nextTrigger;

    public HealthCheckOrchestrator(
        IHealthCheckCycleExecutor executor,
        INetworkChangeDebouncer debouncer,
        IMessenger messenger,
        IRegistrationStore registrationStore,
        ILogger logger)
        : this(executor, debouncer, messenger, registrationStore, logger, HealthCheckConstants.PeriodicInterval) { }

    internal HealthCheckOrchestrator(
        IHealthCheckCycleExecutor executor,
        INetworkChangeDebouncer debouncer,
        IMessenger messenger,
        IRegistrationStore registrationStore,
        ILogger logger,
        TimeSpan periodicInterval)
    {
        _executor = executor;
        _debouncer = debouncer;
        _messenger = messenger;
        _registrationStore = registrationStore;
        _logger = logger;
        _periodicInterval = periodicInterval;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Stays null until StartAsync sets it or a registration or switch message arrives.
            _currentRegistrationCode = _registrationStore.GetCurrentRegistration()?.RegistrationCode;
        }
        catch (Exception ex)
        {
            _logger.Error("[HealthCheck] Failed to read registration store on startup: {Error}",
                         ex.Message);
            // A store failure must not stop startup, so the loop starts with no registration code
            // and the executor receives null.
            _currentRegistrationCode = null;
        }

        _shutdownCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The first wait token is needed before the loop starts, because the loop reads _loopCts
        // without a null check.
        _loopCts = CancellationTokenSource.CreateLinkedTokenSource(_shutdownCts.Token);

        _messenger.Register<HealthCheckRequestMessage>(this);
        _messenger.Register<RegistrationCompletedMessage>(this);
        _messenger.Register<WorkspaceSwitchedMessage>(this);

        _debouncer.Start(_shutdownCts.Token);
        _debouncer.DebouncedNetworkChanged += OnDebouncedNetworkChanged;

        // Task.Run is given the shutdown token, so a caller token that is already cancelled keeps
        // the loop from starting at all.
        _backgroundLoop = Task.Run(
            () => BackgroundLoopAsync(_shutdownCts.Token),
            _shutdownCts.Token);

        // Returns without awaiting; the first cycle runs on the background loop with whatever
        // trigger value _nextTrigger holds by default.
        return Task.CompletedTask;
    }

    public void Stop()
    {
        try { _shutdownCts?.Cancel(); }
        catch (ObjectDisposedException) { }
    }

    public void Dispose()
    {
        Stop();

        _messenger.UnregisterAll(this);

        _debouncer.DebouncedNetworkChanged -= OnDebouncedNetworkChanged;
        _debouncer.Stop();

        // Waits at most two seconds; a loop still running after that is left to end on its own,
        // and errors from the wait are ignored.
        try { _backgroundLoop?.Wait(TimeSpan.FromSeconds(2)); }
        catch (AggregateException) { }
        catch (ObjectDisposedException) { }

        // Disposed only after the wait, so a loop that has stopped no longer reads these sources.
        _loopCts?.Dispose();
        _shutdownCts?.Dispose();
    }

    // -- IRecipient: user-initiated cycle requests -------------------------

    void IRecipient<HealthCheckRequestMessage>.Receive(HealthCheckRequestMessage message)
    {
        // Drops any pending network-change timer, so a change already in flight does not start a
        // second cycle right after this one.
        _debouncer.CancelDebounce();
        RequestCycle(TriggerSource.OnDemand);
    }

    void IRecipient<RegistrationCompletedMessage>.Receive(RegistrationCompletedMessage message)
    {
        // The code is set before the request, so the cycle that the request wakes up reads the new
        // registration.
        _currentRegistrationCode = message.Value;
        RequestCycle(TriggerSource.RegistrationChange);
    }

    void IRecipient<WorkspaceSwitchedMessage>.Receive(WorkspaceSwitchedMessage message)
    {
        _currentRegistrationCode = message.Value;
        RequestCycle(TriggerSource.RegistrationChange);
    }

    // -- Trigger logic -----------------------------------------------------

    private void RequestCycle(TriggerSource trigger)
    {
        lock (_loopLock)
        {
            // Requests made before StartAsync or after shutdown are ignored.
            if (_shutdownCts is null || _shutdownCts.IsCancellationRequested) return;
            _nextTrigger = trigger;
            var oldLoopCts = _loopCts;
            // The replacement source is installed before the old one is cancelled, so a loop that
            // wakes and takes the lock always gets a live token.
            _loopCts = CancellationTokenSource.CreateLinkedTokenSource(_shutdownCts.Token);
            try { oldLoopCts?.Cancel(); } catch (ObjectDisposedException) { }
        }
    }

    // -- Background loop ---------------------------------------------------

    private async Task BackgroundLoopAsync(CancellationToken shutdownToken)
    {
        while (!shutdownToken.IsCancellationRequested)
        {
            CancellationToken loopToken;
            TriggerSource trigger;

            lock (_loopLock)
            {
                trigger = _nextTrigger;
                // Null-forgiving is safe here because StartAsync sets _loopCts before starting the
                // loop, and RequestCycle only ever replaces it.
                loopToken = _loopCts!.Token;
            }

            try
            {
                await _executor.ExecuteAsync(trigger, _currentRegistrationCode, loopToken)
                               .ConfigureAwait(false);

                await Task.Delay(_periodicInterval, loopToken).ConfigureAwait(false);
                // The trigger is reset to Periodic only when no request cancelled the wait, so a
                // trigger stored by RequestCycle is not overwritten.
                if (!loopToken.IsCancellationRequested)
                    _nextTrigger = TriggerSource.Periodic;
            }
            catch (OperationCanceledException) when (shutdownToken.IsCancellationRequested)
            {
                break;
            }
            catch (OperationCanceledException)
            {
                // loopToken cancelled — proceed with _nextTrigger set by RequestCycle
            }
            catch (Exception ex)
            {
                // After a failure the loop still waits a full interval before retrying, so a
                // failing executor cannot spin. A request or shutdown can cut that wait short.
                _logger.Error("[HealthCheck] Cycle failed: {Error}", ex.Message);
                try
                {
                    await Task.Delay(_periodicInterval, loopToken).ConfigureAwait(false);
                    if (!loopToken.IsCancellationRequested)
                        _nextTrigger = TriggerSource.Periodic;
                }
                catch (OperationCanceledException) when (shutdownToken.IsCancellationRequested)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    // loopToken cancelled during backoff — proceed with new trigger
                }
            }
        }
    }

    // -- Event handlers ----------------------------------------------------

    private void OnDebouncedNetworkChanged()
    {
        RequestCycle(TriggerSource.NetworkChange);
    }
}
