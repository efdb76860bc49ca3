/*
 * Generic pipe client: ConnectAsync waits up to timeoutMs, 5000 ms (five seconds) by default, and
 * SendAsync returns one response per request.
 */
using System;
using System.Threading.Tasks;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;

public interface ISecureNamedPipeClient<TRequest, TResponse> : IDisposable
{
    Task ConnectAsync(int timeoutMs = 5000);
    Task<TResponse> SendAsync(TRequest request);
}
