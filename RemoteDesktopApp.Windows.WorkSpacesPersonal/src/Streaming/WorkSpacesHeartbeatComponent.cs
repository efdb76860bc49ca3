using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Models.WsBroker;
using EUCRemoteDesktopLib.Services;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Models;
using System.Configuration;
using System.Globalization;

using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming
{
    /// <summary>
    /// Periodic heartbeat component that reports session status to the VDI service
    /// for self-service WorkSpaces sessions.
    /// 
    /// Lifecycle:
    /// 1. StartAsync() fires-and-forgets initialization:
    ///    a. Calls GetHeartbeatInfo to bootstrap heartbeat details
    ///    b. Populates internal heartbeat fields from the response
    ///    c. Starts a Timer with the returned intervalInSeconds
    /// 2. On each timer tick:
    ///    a. Calls ReportHeartbeat with current session state
    ///    b. Updates _intervalSeconds from the response and rearms the timer
    /// 3. Stop()/Dispose() cancels the timer and any in-flight calls.
    ///
    /// Error handling:
    /// - Transient failures: retried with exponential backoff (1s, 2s, 4s, 8s)
    ///   on transient errors (HTTP 404/500/503/504) up to MaxRetryAttempts times.
    ///   Exceptions thrown by the call abort the attempt without retrying.
    /// - Non-retriable failures: retry loop is immediately abandoned and the
    ///   failure is handled inline.
    /// - Auth errors (401/403/404): heartbeat component stops AND invokes Failed
    ///   event so StreamingService can tear down the session.
    /// - Other failures: suppressed, timer re-armed for next interval.
    /// </summary>
    public sealed class WorkSpacesHeartbeatComponent : IHeartbeatComponent
    {
        private readonly IServiceFactory _serviceFactory;
        private readonly IEndpointBuilder _endpointBuilder;
        private readonly BrokerAuthenticationContext _sessionContext;
        private readonly string _registrationCode;
        private readonly string _resolvedRegionKey;
        private readonly Func<int, CancellationToken, Task> _delayFunc;
        private readonly Func<TimerCallback, object, long, Timer> _timerFactory;
        private readonly ILogger _logger;
        private readonly IMetricsSink? _metricsSink;
        private readonly ISettingsService? _settingsService;

        private const string HeartbeatOperation = "Heartbeat";
        private const int MaxRetryAttempts = 5;

        // Mutable heartbeat state populated on successful GetHeartbeatInfo.
        // BeforeInit fields are written once during initialization before the timer is created.
        // AfterInit fields are updated on the timer thread.
        // BeforeInit
        private string? _heartbeatSessionId;
        private string? _sessionToken;
        private ProxySettings? _proxySettings;
        private string? _clientVersion;
        private List<GenericEndpoint>? _heartbeatEndpoints;
        // AfterInit
        private int _intervalSeconds;

        // Mutable internal state
        private Timer? _timer;
        private CancellationTokenSource? _cts;
        // Used for Stop() and Dispose()
        private int _stopped;
        private int _disposed;
        private int _failed;

        /// <summary>
        /// Raised when heartbeat encounters an unrecoverable failure (e.g. auth error).
        /// The string parameter describes the reason for failure.
        /// Subscribers (e.g. StreamingService) use this to tear down the session.
        /// </summary>
        public event Action<string>? Failed;

        public WorkSpacesHeartbeatComponent(
            IServiceFactory serviceFactory,
            IEndpointBuilder endpointBuilder,
            BrokerAuthenticationContext sessionContext,
            string registrationCode,
            ILogger logger,
            string? resolvedRegionKey = null,
            IMetricsSink? metricsSink = null,
            ISettingsService? settingsService = null)
            : this(
                  serviceFactory,
                  endpointBuilder,
                  sessionContext,
                  registrationCode,
                  Task.Delay,
                  (callback, state, dueTime) => new Timer(callback, state, dueTime, Timeout.Infinite),
                  logger,
                  resolvedRegionKey,
                  metricsSink,
                  settingsService)
        {
        }

        internal WorkSpacesHeartbeatComponent(
            IServiceFactory serviceFactory,
            IEndpointBuilder endpointBuilder,
            BrokerAuthenticationContext sessionContext,
            string registrationCode,
            Func<int, CancellationToken, Task> delayFunc,
            Func<TimerCallback, object, long, Timer> timerFactory,
            ILogger logger,
            string? resolvedRegionKey = null,
            IMetricsSink? metricsSink = null,
            ISettingsService? settingsService = null)
        {
            ThrowIf.Argument.IsNull(serviceFactory, nameof(serviceFactory));
            ThrowIf.Argument.IsNull(endpointBuilder, nameof(endpointBuilder));
            ThrowIf.Argument.IsNull(sessionContext, nameof(sessionContext));
            ThrowIf.Argument.IsNull(registrationCode, nameof(registrationCode));
            ThrowIf.Argument.IsNull(delayFunc, nameof(delayFunc));
            ThrowIf.Argument.IsNull(timerFactory, nameof(timerFactory));
            ThrowIf.Argument.IsNull(logger, nameof(logger));

            _serviceFactory = serviceFactory;
            _endpointBuilder = endpointBuilder;
            _sessionContext = sessionContext;
            _registrationCode = registrationCode;
            _resolvedRegionKey = resolvedRegionKey;
            _delayFunc = delayFunc;
            _timerFactory = timerFactory;
            _logger = logger;
            _metricsSink = metricsSink;
            _settingsService = settingsService;
            _cts = new CancellationTokenSource();
            // _intervalSeconds remains 0 until GetHeartbeatInfo initializes it; the fallback
            // in GetCurrentIntervalMs returns the 300000ms (5 minute) default while it's 0.
        }

        private bool IsStopped => Volatile.Read(ref _stopped) == 1;
        private bool IsDisposed => Volatile.Read(ref _disposed) == 1;

        /// <summary>
        /// Fires-and-forgets heartbeat initialization and timer on a background thread.
        /// Unhandled exceptions from initialization stop the heartbeat and raise Failed.
        /// </summary>
        public void StartAsync()
        {
            if (IsStopped || IsDisposed)
            {
                return;
            }
            // Fire-and-forget initialization on thread pool.
            // If initialization fails or is cancelled, timer never starts.
            _ = Task.Run(() => InitializeAsync()).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    FailAndStop(string.Format(CultureInfo.InvariantCulture, "Heartbeat initialization failed with unhandled exception: {0}", t.Exception?.Flatten()));
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Stops the heartbeat timer and cancels in-flight operations.
        /// Idempotent — safe to call multiple times.
        /// </summary>
        public void Stop()
        {
            // Only the first caller proceeds; later calls return before logging.
            if (Interlocked.Exchange(ref _stopped, 1) == 1)
            {
                return;
            }
            _logger.Info("[HeartbeatComponent] Stopping heartbeat component");

            // Exchange ensures only one caller cancels and disposes the source; the catch covers a
            // racing Dispose.
            var cts = Interlocked.Exchange(ref _cts, null);
            try
            {
                cts?.Cancel();
                cts?.Dispose();
            }
            catch (ObjectDisposedException)
            {
                // Safely ignore if already disposed by concurrent thread
            }

            var timer = Interlocked.Exchange(ref _timer, null);
            timer?.Dispose();

            _logger.Info("[HeartbeatComponent] Heartbeat component stopped");
        }

        /// <summary>
        /// Releases all resources held by the heartbeat component.
        /// Calls Stop() internally.
        /// </summary>
        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
            {
                return;
            }
            Stop();
            // These exchanges find null after Stop() has already cleared both fields.
            Interlocked.Exchange(ref _cts, null)?.Dispose();
            Interlocked.Exchange(ref _timer, null)?.Dispose();
            _logger.Info("[HeartbeatComponent] Heartbeat component disposed");
        }

        /// <summary>
        /// Calls GetHeartbeatInfo to bootstrap the heartbeat session, populates
        /// heartbeat fields from the response, and starts the timer.
        /// </summary>
        private async Task InitializeAsync()
        {
            _logger.Info("[HeartbeatComponent] Heartbeat initialization starting");

            var userSessionService = _serviceFactory.CreateUserSessionService(_logger);

            var request = BuildHeartbeatInfoRequest();

            var result = await ExecuteWithRetryAsync(
                () => userSessionService.GetHeartbeatInfo(request),
                "GetHeartbeatInfo"
            ).ConfigureAwait(false);

            // Null result means the call threw, a retry delay was cancelled, or the component
            // stopped; initialization ends quietly and no timer starts.
            if (result == null || IsStopped || IsDisposed)
            {
                _logger.Info(
                    "[HeartbeatComponent] Heartbeat initialization aborted " +
                    "(result null: {ResultNull}, stopped: {Stopped}, disposed: {Disposed})",
                    result == null, IsStopped, IsDisposed);
                return;
            }

            // Any non-success at initialization, including 500 after exhausted retries, is
            // terminal, unlike ReportHeartbeat which re-arms on non-auth errors.
            if (!result.Succeeded)
            {
                FailAndStop(string.Format(CultureInfo.InvariantCulture, "Heartbeat initialization failed (HTTP {0}, ErrorCode {1})", result.HttpStatusCode, result.ErrorCode));
                return;
            }

            _heartbeatSessionId = result.HeartbeatSessionId;
            // The token from the context is used for reports until a response supplies a new
            // SsoAuthToken.
            _sessionToken = _sessionContext.AuthToken?.Value; // Use the session token from the context, not from the response (which may be null)
            _proxySettings = request.ProxySettings;
            _clientVersion = request.ClientVersion;
            _heartbeatEndpoints = BuildEndpointList(result.EndpointUri, result.EndpointDualStackUri);
            _intervalSeconds = result.IntervalInSeconds;

            _logger.Info(
                "[HeartbeatComponent] Heartbeat initialized with session ID {HeartbeatSessionId}, interval {IntervalSeconds}s",
                _heartbeatSessionId, _intervalSeconds);

            // Example: IntervalInSeconds 60 gives 60000ms; 0 or below gives the 300000ms default.
            // The long multiply avoids int overflow for large intervals.
            var timerIntervalMs = _intervalSeconds > 0 ? _intervalSeconds * 1000L : HeartbeatConstants.DefaultHeartbeatIntervalMs;
            // The timer is one-shot (period Infinite); each tick must call RearmTimer or
            // heartbeats stop.
            _timer = _timerFactory(OnHeartbeatTimerTick, null, timerIntervalMs);

            // Stop() may run between the earlier check and timer creation and would then find
            // _timer still null, so the newly created timer is disposed here.
            if (IsStopped || IsDisposed)
            {
                Interlocked.Exchange(ref _timer, null)?.Dispose();
                return;
            }

            _logger.Info(
                "[HeartbeatComponent] Heartbeat timer started with interval {IntervalMs}ms",
                timerIntervalMs);
        }

        /// <summary>
        /// Timer callback — dispatches a fire-and-forget ReportHeartbeat call.
        /// </summary>
        private void OnHeartbeatTimerTick(object? state)
        {
            if (IsStopped || IsDisposed)
            {
                return;
            }
            // A tick that throws is only logged; the timer is not re-armed in that case, so
            // heartbeats end silently.
            _ = Task.Run(() => ReportHeartbeatAsync()).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    _logger.Error(
                        "[HeartbeatComponent] Heartbeat tick failed with unhandled exception: {Error}",
                        t.Exception?.Flatten().ToString() ?? "Unknown");
                }
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Builds and sends the heartbeat report, updates heartbeat fields from response,
        /// and rearms the timer unless the failure is terminal.
        /// </summary>
        private async Task ReportHeartbeatAsync()
        {
            var userSessionService = _serviceFactory.CreateUserSessionService(_logger);

            var request = BuildReportHeartbeatRequest();

            var result = await ExecuteWithRetryAsync(
                () => userSessionService.ReportHeartbeat(request),
                "ReportHeartbeat"
            ).ConfigureAwait(false);

            // Must check stopped/disposed immediately after async retry results to prevent resurrecting the stopped timer
            if (IsStopped || IsDisposed)
            {
                return;
            }

            // Null means the attempt threw, was cancelled, or stopped; none of these end the
            // session, so the next interval is scheduled with the last known interval.
            if (result == null)
            {
                RearmTimer();
                return;
            }

            if (!result.Succeeded)
            {
                if (IsAuthError(result.HttpStatusCode))
                {
                    FailAndStop(string.Format(CultureInfo.InvariantCulture, "Authentication error during ReportHeartbeat (HTTP {0})", result.HttpStatusCode));
                }
                else
                {
                    _logger.Warning(
                        "[HeartbeatComponent] ReportHeartbeat failed (HTTP {HttpStatusCode}), re-arming timer for next interval",
                        result.HttpStatusCode);
                    RearmTimer();
                }
                return;
            }

            // A zero or negative interval from the response is stored as is; GetCurrentIntervalMs
            // maps it to the 300000ms default.
            Volatile.Write(ref _intervalSeconds, result.IntervalInSeconds);

            // The token is replaced only when the response carries a new one, so an empty value
            // keeps the previous token for the next report.
            if (!string.IsNullOrEmpty(result.SsoAuthToken))
            {
                Volatile.Write(ref _sessionToken, result.SsoAuthToken);
            }

            var intervalMs = GetCurrentIntervalMs();
            _logger.Info(
                "[HeartbeatComponent] Heartbeat reported successfully, next interval {IntervalMs}ms",
                intervalMs);

            RearmTimer(intervalMs);
        }

        /// <summary>
        /// Builds the GetHeartbeatInfo request from heartbeat context and session state.
        /// </summary>
        private GetHeartbeatInfoRequest BuildHeartbeatInfoRequest()
        {
            var resolvedRegion = RegistrationCodeParser.ResolveRegion(_registrationCode, _resolvedRegionKey);
            // With no resolvable region the request goes out with an empty endpoint list.
            var brokerEndpoints = resolvedRegion != null
                ? _endpointBuilder.BuildWsBrokerEndpoints(resolvedRegion)
                : new List<GenericEndpoint>();

            var clientVersion = ConfigurationManager.AppSettings["ProductVersion"] ?? "0.0.0";

            return new GetHeartbeatInfoRequest
            {
                SessionContext = _sessionContext,
                ClientVersion = clientVersion,
                EndpointUrls = brokerEndpoints,
                ProxySettings = _settingsService?.GetConnectionSettings() ?? ProxySettings.SystemProxy
            };
        }

        /// <summary>
        /// Creates a list with dualstack and non-dualstack endpoints.
        /// </summary>
        private static List<GenericEndpoint> BuildEndpointList(Uri? endpointUri, Uri? endpointDualStackUri) {
            var heartbeatEndpoints = new List<GenericEndpoint>();

            // The dual-stack endpoint is added first so it precedes the non-dual-stack one in the
            // list; either may be absent, giving one or zero entries.
            if (endpointDualStackUri != null)
            {
                heartbeatEndpoints.Add(new GenericEndpoint(endpointDualStackUri.ToString(), EndpointType.DUAL_STACK_IPV6));
            }

            if (endpointUri != null)
            {
                heartbeatEndpoints.Add(new GenericEndpoint(endpointUri.ToString(), EndpointType.LEGACY_IPV4));
            }
            return heartbeatEndpoints;
        }

        /// <summary>
        /// Builds the ReportHeartbeat request using the heartbeat session ID
        /// from the initial GetHeartbeatInfo response.
        /// </summary>
        private ReportHeartbeatRequest BuildReportHeartbeatRequest()
        {
            return new ReportHeartbeatRequest
            {
                HeartbeatSessionId = _heartbeatSessionId,
                SessionToken = Volatile.Read(ref _sessionToken),
                EndpointUrls = _heartbeatEndpoints ?? new List<GenericEndpoint>(),
                ProxySettings = _proxySettings ?? ProxySettings.SystemProxy,
                ClientVersion = _clientVersion ?? "0.0.0"
            };
        }

        /// <summary>
        /// Executes an operation with exponential backoff retry on transient failures.
        /// Retries up to MaxRetryAttempts times with backoff: 1s, 2s, 4s, 8s.
        /// Delay is interruptible by cancellation token and cancels on stop/dispose.
        /// </summary>
        private async Task<TResult?> ExecuteWithRetryAsync<TResult>(
            Func<Task<TResult>> operation,
            string operationName) where TResult : ResponseBase
        {
            TResult? lastResult = null;
            // The source is captured once so the delay token stays the same for the whole loop
            // even after Stop() swaps _cts to null.
            var cts = _cts;
            // After Stop() has cleared _cts, delays run without cancellation; the stop checks at
            // the top of each attempt still end the loop.
            var token = cts?.Token ?? CancellationToken.None;

            for (int attempt = 1; attempt <= MaxRetryAttempts; attempt++)
            {
                if (IsStopped || IsDisposed)
                {
                    _logger.Info(
                        "[HeartbeatComponent] Heartbeat stopped or disposed during {OperationName}, aborting retry",
                        operationName);
                    return null;
                }

                try
                {
                    // Any exception ends the loop at once with null and no retry, unlike a failed
                    // response.
                    lastResult = await operation().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Warning(
                        "[HeartbeatComponent] Heartbeat {OperationName} threw exception on attempt {Attempt}: {Error}",
                        operationName, attempt, ex.Message);
                    return null;
                }

                if (lastResult.Succeeded)
                {
                    return lastResult;
                }

                if (!IsRetriableError(lastResult.HttpStatusCode))
                {
                    _logger.Warning(
                        "[HeartbeatComponent] Heartbeat {OperationName} failed with non-retriable error (HTTP {HttpStatusCode}, ErrorCode {ErrorCode}) on attempt {Attempt}",
                        operationName, lastResult.HttpStatusCode, lastResult.ErrorCode, attempt);
                    return lastResult;
                }

                if (attempt < MaxRetryAttempts)
                {
                    // Backoff doubles per attempt: attempt 1 waits 1000ms, 2 waits 2000ms, 3 waits
                    // 4000ms, 4 waits 8000ms; the fifth attempt has no delay after it, so the
                    // longest run waits 15s in total.
                    var delayMs = HeartbeatConstants.InitialRetryDelayMs * (int)Math.Pow(2, attempt - 1);
                    _logger.Info(
                        "[HeartbeatComponent] Heartbeat {OperationName} failed with retriable error (HTTP {HttpStatusCode}), attempt {Attempt} of {MaxRetryAttempts}, retrying in {DelayMs}ms",
                        operationName, lastResult.HttpStatusCode, attempt, MaxRetryAttempts, delayMs);
                    try
                    {
                        await _delayFunc(delayMs, token).ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                        _logger.Info(
                            "[HeartbeatComponent] Heartbeat retry delay cancelled for {OperationName}",
                            operationName);
                        return null;
                    }
                }
            }

            // Reached only when every attempt returned a retriable failure; the last failed result
            // is returned so callers still see its status code.
            _logger.Warning(
                "[HeartbeatComponent] Heartbeat {OperationName} exhausted all {MaxRetryAttempts} retry attempts, last error: HTTP {HttpStatusCode}",
                operationName, MaxRetryAttempts, lastResult?.HttpStatusCode);
            return lastResult;
        }

        /// <summary>
        /// Returns true for HTTP status codes treated as transient (404, 500, 503, 504).
        /// </summary>
        private static bool IsRetriableError(int? httpStatusCode)
        {
            if (httpStatusCode == null)
            {
                return false;
            }
            // 404 is listed as retriable here and also as an auth error in IsAuthError, so a
            // persistent 404 is retried up to five times and then stops the heartbeat.
            return httpStatusCode is
                (int)System.Net.HttpStatusCode.NotFound or
                (int)System.Net.HttpStatusCode.InternalServerError or
                (int)System.Net.HttpStatusCode.ServiceUnavailable or
                (int)System.Net.HttpStatusCode.GatewayTimeout;
        }

        /// <summary>
        /// Counterpart of IsRetriableError: returns true only for HTTP status
        /// codes Broker uses to signal a durable, non-recoverable failure:
        ///   401/403 - session expired or invalid, stop and tear down
        ///   404 - heartbeat session not found, stop and tear down
        /// Used by ReportHeartbeatAsync's post-retry branch to decide whether to
        /// call FailAndStop (stop + teardown) versus RearmTimer (keep session
        /// alive, try next interval). Only appropriate for ReportHeartbeat; for
        /// GetHeartbeatInfo any non-success response is already funneled through
        /// FailAndStop regardless of status code.
        /// </summary>
        private static bool IsAuthError(int? httpStatusCode)
        {
            if (httpStatusCode == null)
            {
                return false;
            }
            return httpStatusCode is
                (int)System.Net.HttpStatusCode.Unauthorized or      // Session expired or invalid, stop and tear down
                (int)System.Net.HttpStatusCode.Forbidden or         // Session denied, stop and tear down
                (int)System.Net.HttpStatusCode.NotFound;            // Heartbeat session not found, stop and tear down
        }

        /// <summary>
        /// Returns the current interval in milliseconds. Falls back to 5 minutes if not yet initialized.
        /// </summary>
        private long GetCurrentIntervalMs()
        {
            var seconds = Volatile.Read(ref _intervalSeconds);
            return seconds > 0 ? seconds * 1000L : HeartbeatConstants.DefaultHeartbeatIntervalMs;
        }

        /// <summary>
        /// Re-arms the timer for the next heartbeat interval.
        /// Uses the provided interval, or falls back to the current _intervalSeconds.
        /// </summary>
        private void RearmTimer(long? intervalMs = null)
        {
            var timerMs = intervalMs ?? GetCurrentIntervalMs();
            var timer = _timer;
            if (!IsStopped && !IsDisposed && timer != null)
            {
                try
                {
                    // Change on a one-shot timer schedules exactly one more tick after timerMs.
                    timer.Change(timerMs, Timeout.Infinite);
                }
                catch (ObjectDisposedException)
                {
                    // Safely ignore if timer was disposed by a concurrent stop/dispose
                }
            }
        }

        /// <summary>
        /// Stops the heartbeat and raises the Failed event to trigger session teardown.
        /// Called on failures that are unrecoverable.
        /// </summary>
        private void FailAndStop(string reason)
        {
            // Ensures Failed is raised and the metric recorded at most once, even if init and a
            // tick fail concurrently.
            if (Interlocked.Exchange(ref _failed, 1) == 1)
            {
                _logger.Info("[HeartbeatComponent] Heartbeat failure suppressed (already failed): {Reason}", reason);
                return;
            }
            _logger.Warning("[HeartbeatComponent] Heartbeat failure: {Reason}", reason);
            _metricsSink?.Record(HeartbeatOperation, "Error", 1.0, new Dictionary<string, string> { ["Reason"] = reason });
            // Subscribers run before Stop(), on the calling background thread.
            Failed?.Invoke(reason);
            Stop();
        }
    }
}
