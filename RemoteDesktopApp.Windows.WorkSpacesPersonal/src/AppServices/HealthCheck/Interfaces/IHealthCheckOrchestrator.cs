/*
 * Disposable lifecycle contract: a cancellable asynchronous start and a synchronous stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices.HealthCheck.Interfaces
{
    public interface IHealthCheckOrchestrator : IDisposable
    {
        Task StartAsync(CancellationToken cancellationToken = default);
        void Stop();
    }
}
