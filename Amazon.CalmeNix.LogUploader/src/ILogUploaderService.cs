/*
 * Disposable service lifecycle contract whose Start returns a LogUploaderStartResult outcome.
 */
namespace Amazon.CalmeNix.LogUploader;

public interface ILogUploaderService : IDisposable
{
    LogUploaderStartResult Start();
    void Stop();
    bool IsRunning { get; }
}
