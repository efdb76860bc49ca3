using Amazon.CalmeNix.LogUploader;
using Amazon.CalmeNix.Metrics;
using CommunityToolkit.Mvvm.Messaging;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Starts or stops the background log uploader when the user's auto log upload setting flips
/// (<see cref="AutoLogUploadChangedMessage"/>, sent by SettingsService after a successful save).
/// Turning it on restarts only a service that <see cref="LogUploaderOrchestrator"/> has already
/// built for a registration; the upload policy still checks region, admin and user settings.
/// Resolved once at startup; the container keeps it alive for the weak-reference messenger.
/// </summary>
public sealed class AutoLogUploadToggleHandler : IRecipient<AutoLogUploadChangedMessage>
{
    private readonly LogUploaderOrchestrator _orchestrator;
    private readonly ILogUploaderLogger _logger;

    /// <summary>
    /// Receives a lifecycle error when Start or Stop throws. May be null.
    /// </summary>
    private readonly ILogUploaderMetrics? _metrics;

    /// <summary>
    /// Metrics sink for operational telemetry. May be null.
    /// </summary>
    private readonly IMetricsSink? _metricsSink;

    public AutoLogUploadToggleHandler(
        LogUploaderOrchestrator orchestrator,
        IMessenger messenger,
        ILogUploaderLogger logger,
        ILogUploaderMetrics? metrics,
        IMetricsSink? metricsSink)
    {
        _orchestrator = orchestrator;
        _logger = logger;
        _metrics = metrics;
        _metricsSink = metricsSink;
        messenger.Register<AutoLogUploadChangedMessage>(this);
    }

    public void Receive(AutoLogUploadChangedMessage message)
    {
        // Runs on the thread that saved the settings; the orchestrator serializes Start and Stop.
        var operation = message.Enabled ? LogUploaderLifecycleOperation.Start : LogUploaderLifecycleOperation.Stop;
        try
        {
            if (message.Enabled)
            {
                var result = _orchestrator.Start();
                _logger.Info($"[AutoLogUploadToggleHandler] Auto log upload turned on: {result}");
            }
            else
            {
                _orchestrator.Stop();
                _logger.Info("[AutoLogUploadToggleHandler] Auto log upload turned off: uploader stopped");
            }
        }
        catch (Exception ex)
        {
            _logger.Error($"[AutoLogUploadToggleHandler] {operation} failed: {ex.Message}");
            try
            {
                _metrics?.ReportLifecycleError(new LogUploaderLifecycleEvent
                {
                    Operation = operation,
                    ErrorReason = ex.GetType().Name,
                    ErrorMessage = ex.Message,
                });
                _metricsSink?.Record("LogUploader", "ToggleFailed", 1,
                    new Dictionary<string, string> { ["Operation"] = operation.ToString() });
            }
            catch { } // telemetry must never break production
        }
    }
}
