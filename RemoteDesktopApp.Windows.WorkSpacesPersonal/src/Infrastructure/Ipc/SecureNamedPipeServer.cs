using System.IO;
using System.IO.Pipes;
using System.Text.Json;
using Amazon.CalmeNix;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Helpers;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Infrastructure.Ipc;

/// <summary>
/// Answers one request on a named pipe that only the current user can open: it waits for a
/// client, reads the request, hands it to the handler and writes the handler's response back.
/// </summary>
public sealed class SecureNamedPipeServer<TRequest, TResponse> : ISecureNamedPipeServer<TRequest, TResponse>
{
    private readonly string _pipeName;
    private readonly Func<TRequest, Task<TResponse>> _handler;
    private readonly ILogger _logger;
    private readonly CancellationTokenSource _stopCts = new();

    public SecureNamedPipeServer(string pipeName, Func<TRequest, Task<TResponse>> handler, ILogger logger)
    {
        ThrowIf.Argument.IsNullOrWhitespace(pipeName, nameof(pipeName));
        ThrowIf.Argument.IsNull(handler, nameof(handler));
        ThrowIf.Argument.IsNull(logger, nameof(logger));
        _pipeName = pipeName;
        _handler = handler;
        _logger = logger;
    }

    public PipeServerState State { get; private set; } = PipeServerState.Pending;

    public event Action? ServerStarted;

    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _stopCts.Token);
        await using var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        State = PipeServerState.Started;
        ServerStarted?.Invoke();

        await pipe.WaitForConnectionAsync(linked.Token).ConfigureAwait(false);
        var request = await PipeMessage.ReadAsync<TRequest>(pipe, linked.Token).ConfigureAwait(false);
        State = PipeServerState.MessageReceived;
        _logger.Info("[PipeServer] Request received on pipe");

        var response = await _handler(request!).ConfigureAwait(false);
        // The handler may stop the server once it has what it needs; the reply is still sent.
        await PipeMessage.WriteAsync(pipe, response, CancellationToken.None).ConfigureAwait(false);
        if (State != PipeServerState.Stopped)
            State = PipeServerState.MessageProcessed;
    }

    public void Stop()
    {
        State = PipeServerState.Stopped;
        _stopCts.Cancel();
    }

    public void Dispose() => Stop();
}

/// <summary>
/// Pipe message framing shared by the server and client: a 4-byte length, then UTF-8 JSON.
/// </summary>
internal static class PipeMessage
{
    private const int MaxLength = 1024 * 1024;

    public static async Task WriteAsync<T>(Stream stream, T value, CancellationToken ct)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(value);
        await stream.WriteAsync(BitConverter.GetBytes(body.Length), ct).ConfigureAwait(false);
        await stream.WriteAsync(body, ct).ConfigureAwait(false);
        await stream.FlushAsync(ct).ConfigureAwait(false);
    }

    public static async Task<T?> ReadAsync<T>(Stream stream, CancellationToken ct)
    {
        var header = new byte[4];
        await stream.ReadExactlyAsync(header, ct).ConfigureAwait(false);
        var length = BitConverter.ToInt32(header);
        if (length < 0 || length > MaxLength)
            throw new InvalidDataException($"Pipe message length {length} is out of range");
        var body = new byte[length];
        await stream.ReadExactlyAsync(body, ct).ConfigureAwait(false);
        return JsonSerializer.Deserialize<T>(body);
    }
}
