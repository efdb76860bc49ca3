/*
 * Contract for running one health-check cycle. It takes a trigger source, an optional registration
 * code and a cancellation token, and returns the cycle result.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Models;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces
{
    /// <summary>
    /// Executes a single health-check cycle.
    /// </summary>
    public interface IHealthCheckCycleExecutor
    {
        Task<HealthCheckCycleResult> ExecuteAsync(
            TriggerSource trigger,
            string? registrationCode,
            CancellationToken cancellationToken);
    }
}
