using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.Metrics;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.RegistrationStore;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// 业务层 orchestrator：包装 <see cref="ILogUploaderService"/> 的 build-once +
/// Start/Stop/Dispose 生命周期。
///
/// 启动后台日志上传的业务入口。
///
/// 生命周期：进程启动时构造，但服务仅在第一次
/// <see cref="Start(string, string, bool)"/> 时构建并 Start。
///
/// 线程安全：所有方法通过锁串行化；Workspace switch 并发 Stop/Start 之间
/// 彼此等待。
/// </summary>
public sealed class LogUploaderOrchestrator : IDisposable
{
    private readonly IRegistrationStore _registrationStore;
    private readonly IDeviceIdentity _deviceIdentity;
    private readonly IAppDataPaths _appDataPaths;
    private readonly ILogUploaderLogger _logger;
    private readonly ILogUploaderMetrics _metrics;
    private readonly IUploadEnabledChecker _checker;
    private readonly object _gate = new object();

    /// <summary>
    /// Metrics sink for operational telemetry. May be null.
    /// </summary>
    private readonly IMetricsSink? _metricsSink;

    /// <summary>
    /// 已构建（或可能为 null）的服务实例。<c>Start(regCode, orgName, adminEnabled)</c>
    /// 内若缺失会按需构建。
    /// </summary>
    private ILogUploaderService? _service;

    /// <summary>
    /// 由 <see cref="Dispose"/> 设为 true；之后任何公开方法都被静默忽略。
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Unit-test-only accessor that exposes the instance of
    /// <see cref="ILogUploaderService"/> the orchestrator currently owns.
    /// The field is read under <c>_gate</c>, so reading it is race-free with
    /// respect to Start/Stop/Dispose; callers must NOT mutate the returned
    /// reference directly (the orchestrator still owns lifecycle and disposal).
    /// </summary>
    internal ILogUploaderService? ServiceForTest
    {
        get
        {
            lock (_gate)
            {
                return _service;
            }
        }
    }

    /// <summary>
    /// 构造 orchestrator 并依赖注入所有底层协作体。
    /// 不构建 LogUploaderService 实例（真正的 service 由
    /// <see cref="Start(string, string, bool)"/> 中的 TryBuildService 按需构建）。
    /// </summary>
    public LogUploaderOrchestrator(
        IRegistrationStore registrationStore,
        IDeviceIdentity deviceIdentity,
        IAppDataPaths appDataPaths,
        ILogUploaderLogger logger,
        ILogUploaderMetrics metrics,
        IUploadEnabledChecker checker,
        IMetricsSink? metricsSink = null)
    {
        _registrationStore = registrationStore;
        _deviceIdentity = deviceIdentity;
        _appDataPaths = appDataPaths;
        _logger = logger;
        _metrics = metrics;
        _checker = checker;
        _metricsSink = metricsSink;
    }

    /// <summary>
    /// 仅启用已构建的服务；<see cref="Start(string, string, bool)"/>
    /// 从未跑过（_service == null）时返回 NotInitialized
    /// 并记录一行 info 日志。
    /// </summary>
    /// <returns>启动服务的结果。</returns>
    public OrchestratorStartResult Start()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return OrchestratorStartResult.NotInitialized;
            }

            // Only the three-argument Start builds the service, so this overload has nothing to
            // run until that has succeeded once.
            if (_service is null)
            {
                // Build-once contract: callers must use Start(regCode, orgName) so the
                // service is constructed exactly once for the process lifetime.
                _logger.Info(
                    "[LogUploaderOrchestrator] log uploader not initialized: " +
                    "Start(regCode, orgName) has not been called yet.");
                return OrchestratorStartResult.NotInitialized;
            }

            // Map throws ArgumentOutOfRangeException for an unknown library result, and the lock
            // is released as that exception leaves.
            return Map(_service.Start());
        }
    }

    /// <summary>
    /// 启用一次性构建：第一次调用会组装配置与单例服务，
    /// 后续调用只复用同一 service 实例，把工作空间切换折叠为
    /// <c>Stop() → 重新评估策略层 → Start()</c>。
    /// </summary>
    public OrchestratorStartResult Start(string regCode, string orgName, bool adminEnabled)
    {
        // This lock makes Stop, re-evaluation and Start one step, so a concurrent Stop or Dispose
        // can't run between them during a workspace switch.
        lock (_gate)
        {
            if (_disposed)
            {
                return OrchestratorStartResult.NotInitialized;
            }

            // A failed build leaves _service null, so the next call with a valid orgName tries the
            // build again.
            if (_service is null)
            {
                var regionKey = RegistrationCodeParser.GetRegionKey(regCode);
                var buildResult = TryBuildService(regCode, orgName, regionKey, adminEnabled);
                // When the build fails, only the build result is reported. Started falls through
                // to the shared _service.Start() below.
                if (buildResult != OrchestratorStartResult.Started)
                {
                    EmitLifecycleMetric(buildResult, regCode, adminEnabled);
                    return buildResult;
                }
            }
            else
            {
                // Reapply current policy without rebuilding service. Stop current
                // uploader, update the policy's session registration, then restart it.
                _logger.Info(
                    "[LogUploaderOrchestrator] Workspace switch: stopping service to " +
                    $"re-evaluate policy (adminEnabled={adminEnabled})");
                // The uploader is stopped before the policy changes, so no running cycle sees a
                // half-updated registration.
                _service.Stop();
                EmitMetric("PolicyReEvaluation", 1);

                // Only the concrete UploadEnabledPolicy can be re-bound. Any other checker keeps
                // its current state across workspace switches.
                if (_checker is UploadEnabledPolicy policy)
                {
                    var regionKey = RegistrationCodeParser.GetRegionKey(regCode);
                    policy.SetSessionRegistration(regionKey, adminEnabled);
                }
            }

            // This runs for both a fresh build and a reused service, so the lifecycle metric and
            // the Disabled log are emitted once per call.
            var result = Map(_service.Start());
            EmitLifecycleMetric(result, regCode, adminEnabled);
            if (result == OrchestratorStartResult.Disabled)
            {
                _logger.Info(
                    "[LogUploaderOrchestrator] Upload disabled by policy: " +
                    $"adminEnabled={adminEnabled}, regCode={regCode}");
            }

            return result;
        }
    }

    /// <summary>
    /// 停止后台上传。
    /// 已构建好的单例 <see cref="ILogUploaderService"/> 会被保留，后续
    /// <see cref="Start(string, string, bool)"/> 只重评估策略层、不重建 service。
    /// </summary>
    public void Stop()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            if (_service is null)
            {
                return;
            }

            _service.Stop();
        }
    }

    /// <summary>
    /// 释放底层服务，
    /// 并将 orchestrator 标记为终态，丢弃后续所有调用。
    /// Dispose 幂等——重复调用无副作用。
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set before the service is disposed, so even if Dispose throws, every
            // later call returns early.
            _disposed = true;
            _service?.Dispose();
            // After this, Start returns NotInitialized, and the service is never rebuilt because
            // _disposed stays true.
            _service = null;
        }
    }

    // Best-effort metric emission. Wrapped in try/catch so that a misconfigured or
    // throwing sink can never break the orchestrator's lifecycle.
    private void EmitMetric(string metricName, double value)
    {
        try
        {
            _metricsSink?.Record(
                operation: "LogUploader",
                metricName: metricName,
                value: value);
        }
        catch
        {
            // Telemetry must not break production logic.
        }
    }

    private void EmitLifecycleMetric(OrchestratorStartResult result, string regCode, bool adminEnabled)
    {
        // NotInitialized and BuildFailed emit nothing here. The build path records BuildFailed on
        // its own.
        switch (result)
        {
            case OrchestratorStartResult.Started:
                EmitMetric("Started", 1);
                break;
            case OrchestratorStartResult.AlreadyRunning:
                EmitMetric("AlreadyRunning", 1);
                break;
            case OrchestratorStartResult.Disabled:
                EmitMetric("Disabled", 1);
                EmitDisableReasonMetrics(regCode, adminEnabled);
                break;
        }
    }

    private void EmitDisableReasonMetrics(string regCode, bool adminEnabled)
    {
        // The reason is picked in priority order: admin disabled, then a known region with uploads
        // off, then user. Each Disabled result emits exactly one reason.
        if (!adminEnabled)
        {
            EmitMetric("AdminDisabled", 1);
            return;
        }

        var regionKey = RegistrationCodeParser.GetRegionKey(regCode);
        // An empty or unknown region key counts as UserDisabled, not RegionDisabled.
        if (!string.IsNullOrEmpty(regionKey)
            && Models.Regions.All.TryGetValue(regionKey, out var r)
            && !r.IsLogUploadEnabled)
        {
            EmitMetric("RegionDisabled", 1);
        }
        else
        {
            EmitMetric("UserDisabled", 1);
        }
    }

    /// <summary>
    /// Unit-test-only constructor that injects a service factory in place of
    /// the production <see cref="LogUploaderConfigFactory"/> +
    /// <see cref="LogUploaderBuilder"/> chain. The orchestrator's
    /// <c>Start(regCode, orgName, adminEnabled)</c> calls the override when it
    /// builds the service, so unit tests can drive the build-once contract
    /// without performing config / S3 I/O.
    /// </summary>
    internal LogUploaderOrchestrator(
        IRegistrationStore registrationStore,
        IDeviceIdentity deviceIdentity,
        IAppDataPaths appDataPaths,
        ILogUploaderLogger logger,
        ILogUploaderMetrics metrics,
        IUploadEnabledChecker checker,
        Func<ILogUploaderService>? buildServiceOverride,
        IMetricsSink? metricsSink = null)
        : this(registrationStore, deviceIdentity, appDataPaths, logger, metrics, checker, metricsSink)
    {
        _buildServiceOverride = buildServiceOverride;
    }

    /// <summary>
    /// Optional override that, when set, replaces the production build path with a
    /// caller-supplied factory. Internal plumbing for orchestrator unit tests; null
    /// in production.
    /// </summary>
    private readonly Func<ILogUploaderService>? _buildServiceOverride;

    /// <summary>
    /// 校验调用方输入并执行 <see cref="LogUploaderConfigFactory"/> +
    /// <see cref="LogUploaderBuilder"/> 组装与 <see cref="ILogUploaderService"/> 构建。
    /// 构建成功返回 Started；OrgName 为空返回 NotInitialized；构建异常返回 BuildFailed。
    /// </summary>
    /// <returns>构建服务的结果。</returns>
    private OrchestratorStartResult TryBuildService(string regCode, string orgName, string regionKey, bool adminEnabled)
    {
        // Whitespace-only orgName is rejected as well. This returns before the policy is bound, so
        // a rejected call changes no state.
        if (string.IsNullOrWhiteSpace(orgName))
        {
            _logger.Info(
                "[LogUploaderOrchestrator] log uploader not initialized: " +
                "OrgName is null or empty.");
            return OrchestratorStartResult.NotInitialized;
        }

        // Pre-bind the policy with the same adminEnabled / regionKey pair that
        // the builder will use, so the very first Start() observes the right
        // state.
        if (_checker is UploadEnabledPolicy policy)
        {
            policy.SetSessionRegistration(regionKey, adminEnabled);
        }

        try
        {
            if (_buildServiceOverride is not null)
            {
                // The override replaces config building and its log line completely. regCode,
                // orgName and regionKey are then used only for the policy.
                _service = _buildServiceOverride();
            }
            else
            {
                var config = LogUploaderConfigFactory.Build(
                    regCode, orgName, regionKey, _deviceIdentity, _appDataPaths);

                _logger.Info(
                    $"[LogUploaderOrchestrator] Built config: deviceId={config.Identity.DeviceId}, " +
                    $"orgName={config.Identity.OrganizationName}, " +
                    $"endpoints=[{string.Join(", ", config.Endpoints.DiagnosticsEndpoints.Select(e => e.Url))}], " +
                    $"logDirs={config.FileSystem.LogDirectories.Count}, " +
                    $"uploadStore={config.FileSystem.UploadStoreDirectory}");

                // Build the concrete service through the builder; the orchestrator
                // stores the abstraction so test fakes keep working unchanged.
                _service = new LogUploaderBuilder()
                    .WithConfig(config)
                    .WithLogger(_logger)
                    .WithMetrics(_metrics)
                    .WithUploadEnabledChecker(_checker)
                    .Build();
            }

            // Started here means only that the service was built. The caller still has to start
            // it.
            return OrchestratorStartResult.Started;
        }
        catch (Exception ex)
        {
            _logger.Error(
                "[LogUploaderOrchestrator] log uploader build failed: " + ex.Message +
                ". This is a machine-level error (config validation or HTTP handler init); " +
                "subsequent Start() calls will retry.");
            // The failure sink is guarded separately, so a throwing sink can't replace BuildFailed
            // with an exception.
            try
            {
                _metricsSink?.Record("LogUploader", "BuildFailed", 1,
                    new Dictionary<string, string>
                    {
                        ["ExceptionType"] = ex.GetType().Name,
                        ["ExceptionMessage"] = ex.Message,
                    });
            }
            catch { } // telemetry must never break production
            return OrchestratorStartResult.BuildFailed;
        }
    }

    /// <summary>
    /// 把底层 <see cref="LogUploaderStartResult"/> 枚举映射到本 orchestrator
    /// 对外暴露的 <see cref="OrchestratorStartResult"/>。未知值抛出
    /// <see cref="ArgumentOutOfRangeException"/>。
    /// </summary>
    /// <returns>启动服务的结果。</returns>
    private static OrchestratorStartResult Map(LogUploaderStartResult libraryResult)
    {
        return libraryResult switch
        {
            LogUploaderStartResult.Started => OrchestratorStartResult.Started,
            LogUploaderStartResult.AlreadyRunning => OrchestratorStartResult.AlreadyRunning,
            LogUploaderStartResult.Disabled => OrchestratorStartResult.Disabled,
            _ => throw new ArgumentOutOfRangeException(
                nameof(libraryResult),
                $"Unexpected LogUploaderStartResult: {libraryResult}"),
        };
    }
}
