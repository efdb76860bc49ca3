using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CalmeNix;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Messages;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
///     Monitors network connectivity after an auth page loads in Theater mode.
///     Uses polling to wait for the refresh interval, then waits for a fresh health
///     check confirming internet + broker are healthy before signaling that
///     the auth page is safe to refresh.
///     Lifecycle:
///     1. Poll at the poll interval from page-load time
///     2. Once the refresh interval has elapsed, set expired = true
///     3. After expiry, request a health check
///     4. WaitForRefreshAsync resolves when health check confirms network is up
/// </summary>
internal sealed class AuthPageRefreshMonitor : IDisposable
{
    private readonly IMessenger _messenger;
    private readonly ILogger _logger;
    private readonly DateTime _pageLoadTimeUtc;
    private readonly CancellationTokenSource _linkedCts;
    private readonly CancellationTokenRegistration _ctr;
    private readonly TaskCompletionSource<bool> _refreshTcs = new();
    private volatile bool _expired;
    private volatile bool _disposed;

    /// <param name="messenger">IMessenger for health check communication.</param>
    /// <param name="logger">Telemetry logger.</param>
    /// <param name="ct">Caller cancellation token for shutdown.</param>
    /// <param name="pageLoadTimeUtc">
    ///     Baseline timestamp for the refresh window. Defaults to now if not provided.
    /// </param>
    public AuthPageRefreshMonitor(IMessenger messenger, ILogger logger, CancellationToken ct, DateTime? pageLoadTimeUtc = null)
        : this(messenger, logger, ct, AuthenticationConstants.AuthPageRefreshPollInterval, pageLoadTimeUtc)
    {
    }

    /// <summary>
    ///     Internal constructor exposing the poll interval.
    /// </summary>
    internal AuthPageRefreshMonitor(IMessenger messenger, ILogger logger, CancellationToken ct, TimeSpan pollInterval, DateTime? pageLoadTimeUtc = null)
    {
        _messenger = messenger;
        _logger = logger;
        _pageLoadTimeUtc = pageLoadTimeUtc ?? DateTime.UtcNow;
        _linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // Either the caller token or Dispose cancels the linked source, which cancels the wait
        // task unless it already completed.
        _ctr = _linkedCts.Token.Register(() => _refreshTcs.TrySetCanceled());

        // Started from the constructor, so polling begins immediately; the fire-and-forget task
        // swallows its own cancellation.
        _ = Task.Run(() => PollLoopAsync(_linkedCts.Token, pollInterval), _linkedCts.Token);
    }

    /// <summary>
    ///     Task that resolves when the auth page is safe to refresh — network
    ///     is confirmed up after the refresh interval has elapsed.
    ///     Is canceled if the caller's cancellation token fires or Dispose()
    ///     is called before network confirmation.
    /// </summary>
    public Task WaitForRefreshAsync() => _refreshTcs.Task;

    /// <inheritdoc />
    public void Dispose()
    {
        // The flag is not atomic; two threads calling Dispose at once could both pass this check.
        if (_disposed) return;
        _disposed = true;

        // Cancel runs before disposing the source so the registration can still cancel the TCS and
        // stop the loop.
        _linkedCts.Cancel();
        _linkedCts.Dispose();
        _ctr.Dispose();
        _refreshTcs.TrySetCanceled();
        // Removes the health-check registration if the loop reached that point; harmless if it
        // never registered.
        _messenger.UnregisterAll(this);
    }

    /// <summary>
    ///     Polls at the given interval until the refresh interval has elapsed, then
    ///     registers for a health check and requests one — waits until
    ///     internet + broker are both healthy, then completes the TCS.
    /// </summary>
    private async Task PollLoopAsync(CancellationToken ct, TimeSpan pollInterval)
    {
        try
        {
            // Expiry is checked only after each delay, so the refresh is detected up to one poll
            // interval late.
            while (!ct.IsCancellationRequested && !_expired)
            {
                await Task.Delay(pollInterval, ct).ConfigureAwait(false);

                var elapsed = DateTime.UtcNow - _pageLoadTimeUtc;
                if (elapsed >= AuthenticationConstants.AuthPageRefreshInterval)
                {
                    _expired = true;
                    _logger.Info("[AuthPageRefresh] Refresh interval reached ({Elapsed}), waiting for network confirmation", elapsed);
                }
            }

            // Prevents registering for messages after cancellation, which Dispose could otherwise
            // miss.
            if (ct.IsCancellationRequested) return;

            // Expired — request a health check to confirm network is up.
            _messenger.Register<HealthCheckCompletedMessage>(this, OnHealthCheckCompleted);
            // Registration comes before Send so a reply delivered synchronously is not missed.
            _messenger.Send(new HealthCheckRequestMessage());
        }
        catch (OperationCanceledException)
        {
            // Normal cancellation — TCS is canceled by the token registration
        }
    }

    /// <summary>
    ///     Receives health check results. Only completes the TCS when both
    ///     internet connectivity and broker ping are healthy (or the broker
    ///     check is skipped in minimal mode).
    /// </summary>
    private void OnHealthCheckCompleted(object recipient, HealthCheckCompletedMessage message)
    {
        // Guards against a message arriving during or after Dispose.
        if (_disposed) return;

        var result = message.Result;
        var internetHealthy = result.InternetConnectivity.IsHealthy;
        // In minimal mode the broker result is ignored and internet alone decides.
        var brokerHealthy = result.IsMinimalMode || result.BrokerPing.IsHealthy;

        if (internetHealthy && brokerHealthy)
        {
            _logger.Info("[AuthPageRefresh] Network confirmed healthy, triggering refresh");
            // Unregistering first stops later health-check results from reaching an already
            // completed monitor.
            _messenger.UnregisterAll(this);
            _refreshTcs.TrySetResult(true);
        }
        else
        {
            // Only logs; no new health check is requested here, so completion depends on later
            // HealthCheckCompletedMessage broadcasts.
            _logger.Info("[AuthPageRefresh] Network not yet healthy (Internet={Internet}, Broker={Broker}), waiting...",
                result.InternetConnectivity.Status, result.BrokerPing.Status);
        }
    }
}
