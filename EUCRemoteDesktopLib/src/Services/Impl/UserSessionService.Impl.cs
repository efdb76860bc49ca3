/*
 * Wraps three remote gateways behind request and result calls that turn failures into error-coded
 * results. The single-call methods validate their request, call one gateway, and map any exception
 * to a result: the code comes from a WorkspacesClientException when there is one, otherwise it is
 * UnExpectedError. PrepareSession polls the broker's AllocateResource until the broker stops
 * asking to retry or 15 minutes pass, and times the work as Connect or StartConnect. The portal
 * and heartbeat calls each time themselves through a MetricScope that is given KnownErrors.
 * LaunchUserSessionWaitForActiveSession chains LaunchUserSession, repeated DescribeUserSession
 * polls and a second LaunchUserSession once the session reports ACTIVE.
 */
using Amazon.CalmeNix;
using Amazon.CalmeNix.Metrics;
using EUCRemoteDesktopLib.Models;
using EUCRemoteDesktopLib.Models.Errors;
using EUCRemoteDesktopLib.Models.Photon;
using EUCRemoteDesktopLib.Models.Requests;
using EUCRemoteDesktopLib.Models.Responses;
using EUCRemoteDesktopLib.Internal.CloudServices.EUCSSO;
using EUCRemoteDesktopLib.Internal.CloudServices.WsBroker;
using EUCRemoteDesktopLib.Internal.Exceptions;
using EUCRemoteDesktopLib.Internal.Gateways.PhotonPortal;
using EUCRemoteDesktopLib.Internal.Telemetry;
using EUCRemoteDesktopLib.Internal.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace EUCRemoteDesktopLib.Services.Impl
{
    /// <summary>
    /// Holds only the injected gateways, logger and optional metrics sink in readonly fields, plus
    /// two static readonly sets, so separate calls share no mutable state.
    /// </summary>
    internal class UserSessionServiceImpl : UserSessionService
    {
        private readonly IWorkSpacesBrokerGateway _workSpacesBrokerGateway;
        private readonly IPhotonPortalGateway _photonPortalGateway;
        private readonly IEUCSSOGateway _eucSsoGateway;
        private readonly ILogger _logger;
        /// <summary>
        /// May be null; PrepareSession reaches it only through ?. and a null-checked timer, so
        /// without a sink it records nothing.
        /// </summary>
        private readonly IMetricsSink _metrics;

        /// <summary>
        /// Error codes that MetricScope and PrepareSession record as a server error (outcome Error)
        /// rather than a client error (outcome Fault).
        /// </summary>
        private static readonly ErrorCode[] KnownErrors =
        [
            ErrorCode.HttpClient3xxNetworkError,
            ErrorCode.HttpClient4xxNetworkError,
            ErrorCode.HttpClientSocketNetworkError,
            ErrorCode.HttpClientTimeoutError,
            ErrorCode.HttpClientUnknownNetworkError,
        ];

        /// <summary>
        /// Only the three gateways are null-checked here; metrics is optional and defaults to null.
        /// </summary>
        public UserSessionServiceImpl(IWorkSpacesBrokerGateway workSpacesBrokerGateway,
            IPhotonPortalGateway photonPortalGateway,
            IEUCSSOGateway eucSsoGateway,
            ILogger logger,
            IMetricsSink? metrics = null)
        {
            ThrowIf.Argument.IsNull(workSpacesBrokerGateway, nameof(workSpacesBrokerGateway));
            ThrowIf.Argument.IsNull(photonPortalGateway, nameof(photonPortalGateway));
            ThrowIf.Argument.IsNull(eucSsoGateway, nameof(eucSsoGateway));
            _workSpacesBrokerGateway = workSpacesBrokerGateway;
            _photonPortalGateway = photonPortalGateway;
            _eucSsoGateway = eucSsoGateway;
            _logger = logger;
            _metrics = metrics;
        }

        /// <summary>
        /// Returns the broker's last AllocateResource response once it no longer asks to retry, or
        /// an error result; exceptions are not rethrown to the caller.
        /// </summary>
        public async Task<AllocateResourceResult> PrepareSession(AllocateResourceRequest request)
        {
            // Both timers start together; currentOp picks the one emitted: connectOp if the first
            // response needs no retry, startConnectOp as soon as any retry happens.
            ITimedOperation? connectOp = null;
            ITimedOperation? startConnectOp = null;
            ITimedOperation? currentOp = null;
            // Carries the caught failure into the finally block; null there means success or
            // cancellation.
            Exception? metricException = null;
            bool cancelled = false;
            int retries = 0;

            try
            {
                _logger.Verbose($"PrepareSession({request}) called.");
                // Uses ?. because logging runs before the null check; a null request logs an empty
                // id, and the exception from the check below is caught and returned as a result.
                _logger.Info($"Allocating resource with resourceId/workspaceId: {request?.ResourceId}.");
                ThrowIf.Argument.IsNull(request, nameof(request));

                request!.Validate();
                var cancelSource = new CancellationTokenSource();
                // A 15-minute polling budget. It is checked only after each delay, so the last
                // attempt can start just inside the budget and the call can run past it by one
                // delay plus one broker call.
                TimeSpan maxTimespan = new (0, 0, 15, 0);
                Stopwatch stopwatch = new();
                AllocateResourceResult response;
                stopwatch.Start();

                // Created after validation, so a null or invalid request leaves both timers null
                // and the finally block records no Connect or StartConnect datapoint.
                connectOp = _metrics?.TimeManual("Connect");
                startConnectOp = _metrics?.TimeManual("StartConnect");
                currentOp = connectOp;

                // The token comes from a local source and is checked once at the start of each
                // attempt, before the broker call.
                do
                {
                    cancelSource.Token.ThrowIfCancellationRequested();
                    response = await _workSpacesBrokerGateway.AllocateResource(request.ResourceId,
                        request.ResourceType,
                        request.Protocol,
                        request.Timezone,
                        request.SessionId,
                        request.AuthToken,
                        request.Expiry,
                        request.DeviceUUID,
                        request.SessionContext,
                        request.EndpointUrls,
                        request.ProxySettings);
                    // On retry, the broker's TimeSeconds sets the wait, e.g. 5 gives
                    // Task.Delay(5000). NotifyProgressStatus receives the running count 1, 2, 3
                    // and so on. The delay itself takes no cancellation token.
                    if (response.Response.Retry)
                    {
                        currentOp = startConnectOp;
                        retries++;
                        request.NotifyProgressStatus?.Invoke(retries);
                        await Task.Delay(response.Response.TimeSeconds * 1000);
                    }
                } while (response.Response.Retry && maxTimespan > stopwatch.Elapsed);
                stopwatch.Stop();

                // Tells the caller which timer applied: "Connect" when the first response was
                // final, "StartConnect" after one or more retries.
                response.Operation = currentOp == connectOp ? "Connect" : "StartConnect";
                // The broker still asked to retry when the time ran out. The exception is caught
                // below and turned into an AllocateResourceTimeOut result, which is recorded as a
                // client error (Fault).
                if (response.Response.Retry)
                {
                    throw new WorkspacesClientException(ErrorCode.AllocateResourceTimeOut);
                }

                return response;
            }
            catch (OperationCanceledException operationCanceled)
            {
                // Any OperationCanceledException lands here, including a TaskCanceledException
                // raised inside the gateway call. It is counted as a cancellation rather than an
                // error and returned as UnExpectedError.
                _logger.Error($"{nameof(this.PrepareSession)} was cancelled.", operationCanceled);
                cancelled = true;
                metricException = null;
                return new AllocateResourceResult(ErrorCode.UnExpectedError, operationCanceled);
            }
            catch (Exception ex)
            {
                metricException = ex;
                // Keeps a client exception's own code, e.g. AllocateResourceFallbackLoginRequired,
                // so the finally block and the caller can tell it apart; anything else becomes
                // UnExpectedError.
                var errorCode = ex is WorkspacesClientException clientException ? clientException.ErrorCode : ErrorCode.UnExpectedError;
                var response = new AllocateResourceResult(errorCode, ex);
                _logger.Error($"Error while calling PrepareSession({request}): (errorCode: {errorCode}, errorMessage: {ex.Message})");
                return response;
            }
            finally
            {
                // No Connect/StartConnect datapoint on FallbackLoginRequired;
                // a single fallback count is recorded instead.
                bool isFallback = metricException is WorkspacesClientException fwce
                    && fwce.ErrorCode == ErrorCode.AllocateResourceFallbackLoginRequired;

                // Skipped when currentOp is null, which happens without a metrics sink or when the
                // failure came before the timers were created.
                if (!isFallback && currentOp != null)
                {
                    // Retries metric: number of AllocateResource polling attempts.
                    // Only recorded on genuine outcomes, not on errors or cancellations.
                    if (retries > 0 && metricException == null && !cancelled)
                    {
                        // Retries only rise after currentOp has been switched, so this always
                        // files under StartConnect. For example, three retries and then a final
                        // response record StartAttempts = 3.
                        _metrics?.Record(currentOp == connectOp ? "Connect" : "StartConnect",
                            "StartAttempts", retries);
                    }

                    // Cancel metric: 1 if the operation was cancelled, 0 otherwise.
                    int cancelCount = cancelled ? 1 : 0;
                    // Recorded on every emitted path, errors included, as 1 for a cancelled call
                    // and 0 otherwise.
                    _metrics?.Record(currentOp == connectOp ? "Connect" : "StartConnect",
                        "Cancel", cancelCount);

                    if (metricException != null)
                    {
                        // Attaches exception details to the chosen timer before its outcome is
                        // set. Exceptions that are not a WorkspacesClientException take the Fault
                        // branch.
                        MetricsHelper.AddExceptionDimensions(currentOp, metricException);
                        if (metricException is WorkspacesClientException wce && KnownErrors.Contains(wce.ErrorCode))
                        {
                            currentOp.SetOutcome(MetricOutcome.Error);
                        }
                        else
                        {
                            currentOp.SetOutcome(MetricOutcome.Fault);
                        }
                    }
                    else if (cancelled)
                    {
                        currentOp.SetOutcome(MetricOutcome.Success);
                    }
                    else
                    {
                        currentOp.SetOutcome(MetricOutcome.Success);
                    }
                    // Only the chosen timer is emitted; the other is just disposed below.
                    currentOp.Emit();
                }
                else if (isFallback)
                {
                    // FallbackLoginRequired: record the fallback count once.
                    _metrics?.Record("FallbackLoginRequired", "Success", 1.0);
                }

                // Outcome has already been emitted above; release the timed operations.
                connectOp?.Dispose();
                // Both are disposed on every path. With no sink both are null and nothing happens.
                startConnectOp?.Dispose();
            }
        }

        /// <summary>
        /// The using scope is disposed on return. SetSuccess runs only after the result is built,
        /// so a failure at any step reaches SetException instead.
        /// </summary>
        public async Task<LaunchUserSessionResult> LaunchUserSession(LaunchUserSessionRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiLaunchUserSession", KnownErrors);

            try
            {
                _logger.Verbose($"LaunchUserSession({request}) called.");
                ThrowIf.Argument.IsNull(request, nameof(request));

                // A Validate failure is thrown inside the try, so it comes back as an error result
                // and is reported to the scope, without the gateway being called.
                request!.Validate();
                var response = await _photonPortalGateway.LaunchUserSession(request);

                var launchUserSessionResult = new LaunchUserSessionResult()
                {
                    Response = response
                };
                scope.SetSuccess();
                return launchUserSessionResult;
            }
            catch (Exception ex)
            {
                scope.SetException(ex);
                // Same mapping as the other calls: a client exception keeps its code, and anything
                // else becomes UnExpectedError.
                var errorCode = ex is WorkspacesClientException clientException ? clientException.ErrorCode : ErrorCode.UnExpectedError;
                var response = new LaunchUserSessionResult(errorCode, ex);
                _logger.Error($"Error while calling LaunchUserSession({request}): (errorCode: {errorCode}, errorMessage: {ex.Message})");
                return response;
            }
        }

        /// <summary>
        /// Also drives each status check of the wait loop in LaunchUserSessionWaitForActiveSession,
        /// so every poll adds its own DescribeUserSession metric.
        /// </summary>
        public async Task<DescribeUserSessionResult> DescribeUserSession(DescribeUserSessionRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiDescribeUserSession", KnownErrors);

            try
            {
                _logger.Verbose($"DescribeUserSession({request}) called.");
                ThrowIf.Argument.IsNull(request, nameof(request));

                request!.Validate();
                var response = await _photonPortalGateway.DescribeUserSession(request);

                var describeUserSessionResult = new DescribeUserSessionResult()
                {
                    Response = response
                };
                scope.SetSuccess();
                return describeUserSessionResult;
            }
            catch (Exception ex)
            {
                scope.SetException(ex);
                var errorCode = ex is WorkspacesClientException clientException ? clientException.ErrorCode : ErrorCode.UnExpectedError;
                var response = new DescribeUserSessionResult(errorCode, ex);
                _logger.Error($"Error while calling DescribeUserSession({request}): (errorCode: {errorCode}, errorMessage: {ex.Message})");
                return response;
            }
        }

        public async Task<GetSessionsResult> GetSessions(GetSessionsRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiGetSessions", KnownErrors);

            try
            {
                _logger.Verbose($"GetSessions({request}) called.");
                ThrowIf.Argument.IsNull(request, nameof(request));

                request!.Validate();
                var response = await _photonPortalGateway.GetSessions(request);

                // Only the gateway response's Sessions collection is passed on, not the whole
                // response.
                var getSessionsResult = new GetSessionsResult()
                {
                    Response = response.Sessions
                };
                scope.SetSuccess();
                return getSessionsResult;
            }
            catch (Exception ex)
            {
                scope.SetException(ex);
                var errorCode = ex is WorkspacesClientException clientException ? clientException.ErrorCode : ErrorCode.UnExpectedError;
                var response = new GetSessionsResult(errorCode, ex);
                _logger.Error($"Error while calling GetSessions({request}): (errorCode: {errorCode}, errorMessage: {ex.Message})");
                return response;
            }
        }

        /// <summary>
        /// Same validate, call and map pattern as LaunchUserSession, against the portal's
        /// EndSession.
        /// </summary>
        public async Task<EndSessionResult> EndSession(EndSessionRequest request)
        {
            using var scope = new MetricScope(_metrics, "PhotonPortalApiEndSession", KnownErrors);

            try
            {
                _logger.Verbose($"EndSession({request}) called.");
                ThrowIf.Argument.IsNull(request, nameof(request));

                request!.Validate();
                var response = await _photonPortalGateway.EndSession(request);

                var endSessionResult = new EndSessionResult()
                {
                    Response = response
                };
                scope.SetSuccess();
                return endSessionResult;
            }
            catch (Exception ex)
            {
                scope.SetException(ex);
                var errorCode = ex is WorkspacesClientException clientException ? clientException.ErrorCode : ErrorCode.UnExpectedError;
                var response = new EndSessionResult(errorCode, ex);
                _logger.Error($"Error while calling EndSession({request}): (errorCode: {errorCode}, errorMessage: {ex.Message})");
                return response;
            }
        }

        /// <summary>
        /// Default retry interval in milliseconds when the session detail doesn't specify one.
        /// </summary>
        private const long DefaultRetryIntervalMs = 15000;
        /// <summary>
        /// One second in milliseconds. Used when converting TotalWaitTimeInSeconds
        /// to milliseconds for the polling timeout.
        /// </summary>
        private const long OneSecondMs = 1000;
        /// <summary>
        /// Default maximum time to wait for an on-demand session to become ACTIVE (5 minutes).
        /// Used when the session detail doesn't specify TotalWaitTimeInSeconds.
        /// </summary>
        private const long DefaultMaxWaitTimeMs = 300000;

        /// <summary>
        /// Session states that indicate the session will never become active.
        /// If the session enters any of these states, the wait loop aborts early.
        /// </summary>
        private static readonly HashSet<string> TerminalStates = new(StringComparer.OrdinalIgnoreCase)
        {
            "FAILED", "ERROR", "TERMINATED"
        };

        /// <summary>
        /// Returns the broker gateway's result object as is. Only failures build a new result here.
        /// </summary>
        public async Task<GetHeartbeatInfoResult> GetHeartbeatInfo(GetHeartbeatInfoRequest request)
        {
            using var scope = new MetricScope(_metrics, "GetHeartbeatInfo", KnownErrors);

            try
            {
                _logger.Verbose("GetHeartbeatInfo({0}) called.", request);
                ThrowIf.Argument.IsNull(request, nameof(request));
                request!.Validate();

                var response = await _workSpacesBrokerGateway.GetHeartbeatInfo(
                    request.SessionContext,
                    request.EndpointUrls,
                    request.ProxySettings);
                scope.SetSuccess();
                return response;
            }
            catch (Exception ex)
            {
                scope.SetException(ex);
                var errorCode = ex is WorkspacesClientException clientException
                    ? clientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                var response = new GetHeartbeatInfoResult(errorCode, ex);

                // For network failures the HTTP status is copied onto the result. It stays null
                // when the exception carries no status.
                if (ex is WorkspacesClientNetworkException networkException)
                {
                    response.HttpStatusCode = networkException.StatusCode?.GetCode();
                }

                _logger.Error("Error while calling GetHeartbeatInfo({0}): (errorCode: {1}, errorMessage: {2})",
                    request, errorCode, ex.Message);
                return response;
            }
        }

        /// <summary>
        /// Same shape as GetHeartbeatInfo, but the call goes to the SSO gateway with the heartbeat
        /// session id and session token.
        /// </summary>
        public async Task<ReportHeartbeatResult> ReportHeartbeat(ReportHeartbeatRequest request)
        {
            using var scope = new MetricScope(_metrics, "ReportHeartbeat", KnownErrors);

            try
            {
                _logger.Verbose("ReportHeartbeat({0}) called.", request);
                ThrowIf.Argument.IsNull(request, nameof(request));
                request!.Validate();

                var response = await _eucSsoGateway.ReportHeartbeat(
                    request.HeartbeatSessionId,
                    request.SessionToken,
                    request.EndpointUrls,
                    request.ProxySettings);
                scope.SetSuccess();
                return response;
            }
            catch (Exception ex)
            {
                scope.SetException(ex);
                var errorCode = ex is WorkspacesClientException clientException
                    ? clientException.ErrorCode
                    : ErrorCode.UnExpectedError;
                var response = new ReportHeartbeatResult(errorCode, ex);

                if (ex is WorkspacesClientNetworkException networkException)
                {
                    response.HttpStatusCode = networkException.StatusCode?.GetCode();
                }

                _logger.Error("Error while calling ReportHeartbeat({0}): (errorCode: {1}, errorMessage: {2})",
                    request, errorCode, ex.Message);
                return response;
            }
        }

        /// <summary>
        /// Launches a user session and waits for it to become active if it's an on-demand session.
        /// </summary>
        public async Task<LaunchUserSessionResult> LaunchUserSessionWaitForActiveSession(
            LaunchUserSessionRequest launchRequest,
            CancellationToken ct)
        {
            _logger.Info("LaunchUserSessionWaitForActiveSession: FleetName={0}", launchRequest.FleetName);

            // The first launch call; its metrics and error mapping come from LaunchUserSession.
            var result = await LaunchUserSession(launchRequest);

            if (!result.Succeeded)
            {
                _logger.Error("LaunchUserSession failed: {0} {1}", result.ErrorCode, result.ErrorMessage);
                // Builds a fresh result that keeps the original message. A missing code falls back
                // to UnExpectedError.
                var errorCode = result.ErrorCode ?? ErrorCode.UnExpectedError;
                return new LaunchUserSessionResult(errorCode,
                    new WorkspacesClientException(errorCode, result.ErrorMessage ?? "Failed to launch session."));
            }

            var session = result.Response!;
            _logger.Info("LaunchUserSession: Status={0}, SessionId={1}",
                session?.InstanceStatus,
                session?.ConnectionInformation?.SessionId);

            // Polling happens only for a session that has polling information and is not ACTIVE. A
            // session without polling information that is not ACTIVE skips straight to the state
            // check below and fails there.
            if (session?.OnDemandPollingInformation != null &&
                !string.Equals(session.InstanceStatus, "ACTIVE", StringComparison.OrdinalIgnoreCase))
            {
                var sessionId = session.ConnectionInformation?.SessionId;
                if (string.IsNullOrEmpty(sessionId))
                {
                    _logger.Error("LaunchUserSession returned no SessionId for polling.");
                    return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                        new WorkspacesClientException(ErrorCode.UnExpectedError,
                            "No session ID available for polling."));
                }

                var pollingInfo = session.OnDemandPollingInformation;
                // TotalWaitTimeInSeconds 120 gives 120000 ms; zero or a negative value gives the
                // 300000 ms default.
                long totalWaitTimeMs = pollingInfo.TotalWaitTimeInSeconds > 0
                    ? pollingInfo.TotalWaitTimeInSeconds * OneSecondMs
                    : DefaultMaxWaitTimeMs; // Default: 5 minutes
                // remainingMs never changes. The time left is always the total minus the
                // stopwatch, measured from here.
                long remainingMs = totalWaitTimeMs;
                var stopwatch = Stopwatch.StartNew();

                while (!string.Equals(session.InstanceStatus, "ACTIVE", StringComparison.OrdinalIgnoreCase))
                {
                    // The terminal check runs before the deadline check, so a FAILED status ends
                    // the wait even when time remains. The match ignores case, so "failed" also
                    // counts.
                    if (TerminalStates.Contains(session.InstanceStatus!))
                    {
                        _logger.Error("Session entered terminal state: {0}", session.InstanceStatus);
                        return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                            new WorkspacesClientException(ErrorCode.UnExpectedError,
                                "Session entered terminal state: " + session.InstanceStatus));
                    }

                    // With a 60000 ms total and 45000 ms elapsed, 15000 ms are left.
                    long effectiveRemainingMs = remainingMs - stopwatch.ElapsedMilliseconds;

                    if (effectiveRemainingMs <= 0)
                    {
                        return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                            new WorkspacesClientException(ErrorCode.UnExpectedError,
                                "Session did not become active within the allowed time."));
                    }

                    // Neither this call nor the token-aware delay below is caught in this method,
                    // so cancellation reaches the caller as an exception rather than as an error
                    // result.
                    ct.ThrowIfCancellationRequested();

                    // Reads the interval from the most recent session details, so each describe
                    // response can change the next wait.
                    var retryInterval = session.OnDemandPollingInformation?.NextRetryIntervalInMillis > 0
                        ? session.OnDemandPollingInformation.NextRetryIntervalInMillis
                        : DefaultRetryIntervalMs;

                    // The wait is capped by the time left, and the cap keeps the int cast in
                    // range. A 15000 ms interval with 4000 ms left waits 4000 ms, makes one last
                    // describe call, then times out on the next pass unless the session is ACTIVE.
                    await Task.Delay((int)Math.Min(Math.Min(retryInterval, effectiveRemainingMs), int.MaxValue), ct);

                    // The describe request reuses the client version, endpoints, cookies and CSRF
                    // token of the launch request.
                    var describeRequest = new DescribeUserSessionRequest
                    {
                        UserSessionId = sessionId,
                        ClientVersion = launchRequest.ClientVersion,
                        EndpointUrls = launchRequest.EndpointUrls,
                        Cookies = launchRequest.Cookies,
                        CSRFToken = launchRequest.CSRFToken
                    };

                    var detailResult = await DescribeUserSession(describeRequest);
                    // Any failed status check ends the wait at once with a generic error; the
                    // describe call is not retried.
                    if (!detailResult.Succeeded)
                    {
                        _logger.Error("DescribeUserSession failed: {0}", detailResult.ErrorCode);
                        return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                            new WorkspacesClientException(ErrorCode.UnExpectedError,
                                "Failed to check session status."));
                    }

                    // Replacing session lets the loop condition and the next pass see the new
                    // status and polling information.
                    session = detailResult.Response;
                    if (session == null)
                    {
                        _logger.Error("DescribeUserSession returned null session.");
                        return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                            new WorkspacesClientException(ErrorCode.UnExpectedError,
                                "Received empty session from describe call."));
                    }
                }
            }

            // Reached either after polling saw ACTIVE or when no polling took place.
            if (!string.Equals(session?.InstanceStatus, "ACTIVE", StringComparison.OrdinalIgnoreCase))
            {
                return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                    new WorkspacesClientException(ErrorCode.UnExpectedError,
                        "Session is in unexpected state: " + session?.InstanceStatus));
            }

            ct.ThrowIfCancellationRequested();
            // A second launch call once the session is ACTIVE. Its response, not the first launch
            // or describe response, is what the caller receives.
            var finalSessionResult = await LaunchUserSession(launchRequest);
            if (!finalSessionResult.Succeeded)
            {
                return new LaunchUserSessionResult(ErrorCode.UnExpectedError,
                    new WorkspacesClientException(ErrorCode.UnExpectedError,
                        "Failed to get session connection details."));
            }
            // Copies only Response into a new result, so other fields of the second launch result
            // are not carried over.
            return new LaunchUserSessionResult
            {
                Response = finalSessionResult.Response
            };
        }
    }
}
