/*
 * Generic pipe server that starts asynchronously and stops synchronously, raises ServerStarted and
 * exposes its PipeServerState. The enum runs from Pending to Stopped, with MessageReceived and
 * MessageProcessed between.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;

public interface ISecureNamedPipeServer<TRequest, TResponse> : IDisposable
{
    PipeServerState State { get; }
    event Action ServerStarted;
    Task StartAsync(CancellationToken cancellationToken = default);
    void Stop();
}

public enum PipeServerState
{
    Pending,
    Started,
    MessageReceived,
    MessageProcessed,
    Stopped
}
