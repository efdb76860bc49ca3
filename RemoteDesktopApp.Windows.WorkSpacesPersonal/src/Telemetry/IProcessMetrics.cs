namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Process resource metrics: CPU in percent, memory in MB.
/// </summary>
public interface IProcessMetrics : IDisposable
{
    float CpuPercent { get; }
    float MemoryMb { get; }

    /// <summary>
    /// Cumulative idle CPU%.
    /// </summary>
    float IdleCpuPercent { get; }
}
