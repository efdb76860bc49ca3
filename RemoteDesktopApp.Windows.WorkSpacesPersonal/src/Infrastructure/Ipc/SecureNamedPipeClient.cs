/*
 * Client end of a request-response exchange over a local named pipe. The constructor only creates
 * the stream object, and ConnectAsync must succeed before SendAsync. Each SendAsync writes one
 * framed request and then waits for one framed response, both through PipeMessage.
 */
using System.IO.Pipes;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;

/// <summary>
/// Sends one request to a <see cref="SecureNamedPipeServer{TRequest,TResponse}"/> of the same
/// user and reads its response.
/// </summary>
public sealed class SecureNamedPipeClient<TRequest, TResponse> : ISecureNamedPipeClient<TRequest, TResponse>
{
    private readonly NamedPipeClientStream _pipe;
    private readonly ILogger _logger;

    public SecureNamedPipeClient(string pipeName, ILogger logger)
    {
        ThrowIf.Argument.IsNullOrWhitespace(pipeName, nameof(pipeName));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        _logger = logger;
        // The "." server name is the local machine. CurrentUserOnly lets the client connect only
        // to a pipe owned by the current user.
        _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut,
            PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
    }

    public async Task ConnectAsync(int timeoutMs = 5000)
    {
        await _pipe.ConnectAsync(timeoutMs).ConfigureAwait(false);
        _logger.Info("[PipeClient] Connected to pipe");
    }

    public async Task<TResponse> SendAsync(TRequest request)
    {
        // Calling SendAsync before ConnectAsync, or after the pipe has dropped, fails here rather
        // than inside PipeMessage.
        if (!_pipe.IsConnected)
            throw new InvalidOperationException("Connect before sending.");
        await PipeMessage.WriteAsync(_pipe, request, CancellationToken.None).ConfigureAwait(false);
        return (await PipeMessage.ReadAsync<TResponse>(_pipe, CancellationToken.None).ConfigureAwait(false))!;
    }

    public void Dispose() => _pipe.Dispose();
}
