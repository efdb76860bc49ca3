namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Structured outcome of starting the telemetry orchestrator.
/// </summary>
public enum OrchestratorStartResult
{
    /// <summary>Telemetry was started.</summary>
    Started,

    /// <summary>Telemetry is already running; this call was a no-op.</summary>
    AlreadyRunning,

    /// <summary>Cobranding has explicitly disabled telemetry; this call was a no-op.</summary>
    Disabled,

    /// <summary>
    /// Initialization has not completed yet.
    /// </summary>
    NotInitialized,

    /// <summary>
    /// Metrics pipeline construction failed; telemetry could not start.
    /// </summary>
    BuildFailed,
}
