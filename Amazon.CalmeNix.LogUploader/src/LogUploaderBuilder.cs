/*
 * Assembles a LogUploaderService from a required config and logger. Metrics, the log-type
 * classifier and the upload-enabled checker are optional and default to a no-op sink,
 * DefaultLogTypeClassifier and an always-true checker. Build copies the config with the chosen
 * classifier and checker, validates the copy, then wires the mutex guard, S3 publisher, archiver
 * and eligibility tracker into the service.
 */
using System;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Fluent builder for LogUploaderService. Validates the supplied LogUploaderConfig when Build() is called.
/// </summary>
public sealed class LogUploaderBuilder
{
    private LogUploaderConfig? _config;
    private ILogUploaderLogger? _logger;
    private ILogUploaderMetrics _metrics = NullLogUploaderMetrics.Instance;
    private ILogTypeClassifier _classifier = new DefaultLogTypeClassifier();
    private IUploadEnabledChecker _checker = AlwaysEnabledChecker.Instance;

    public LogUploaderBuilder WithConfig(LogUploaderConfig config)
    {
        _config = config ?? throw new ArgumentNullException(nameof(config));
        return this;
    }

    public LogUploaderBuilder WithLogger(ILogUploaderLogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        return this;
    }

    public LogUploaderBuilder WithMetrics(ILogUploaderMetrics metrics)
    {
        _metrics = metrics ?? throw new ArgumentNullException(nameof(metrics));
        return this;
    }

    public LogUploaderBuilder WithLogTypeClassifier(ILogTypeClassifier classifier)
    {
        _classifier = classifier ?? throw new ArgumentNullException(nameof(classifier));
        return this;
    }

    public LogUploaderBuilder WithUploadEnabledChecker(IUploadEnabledChecker checker)
    {
        _checker = checker ?? throw new ArgumentNullException(nameof(checker));
        return this;
    }

    public ILogUploaderService Build()
    {
        if (_config is null)
            throw new InvalidOperationException("Config is required. Call WithConfig() before Build().");
        if (_logger is null)
            throw new InvalidOperationException("Logger is required. Call WithLogger() before Build().");

        // The with-expression makes a shallow copy of the record. Any LogTypeClassifier and
        // UploadEnabledChecker already in the caller's config are replaced by the builder's
        // values, which are the defaults unless the With methods were called.
        var resolvedConfig = _config with
        {
            LogTypeClassifier = _classifier,
            UploadEnabledChecker = _checker,
        };
        // Validation runs after the copy so the injected classifier and checker pass its null
        // checks. An invalid config throws ArgumentException here, before any component is
        // created.
        resolvedConfig.Validate();

        var singleInstanceGuard = new WindowsNamedMutexGuard(resolvedConfig.Timing.MutexName, resolvedConfig.Timing.MutexTimeoutMs);
        var s3Publisher = new S3DiagnosticPublisher(resolvedConfig, _logger, _metrics);
        var archiver = new FileArchiver(resolvedConfig.FileSystem, _logger);
        // The tracker and the service share one archiver instance, so marker lookups and marker
        // writes use the same set of log roots.
        var eligibilityTracker = new FileEligibilityTracker(resolvedConfig.FileSystem, archiver, _logger);

        return new LogUploaderService(
            resolvedConfig,
            singleInstanceGuard,
            s3Publisher,
            archiver,
            eligibilityTracker,
            _logger,
            _metrics);
    }

    private sealed class AlwaysEnabledChecker : IUploadEnabledChecker
    {
        public static readonly AlwaysEnabledChecker Instance = new();

        private AlwaysEnabledChecker() { }

        public bool IsUploadEnabled() => true;
    }
}
