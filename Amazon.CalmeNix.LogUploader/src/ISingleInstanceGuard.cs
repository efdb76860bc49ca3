/*
 * Disposable guard contract with a bool-returning TryAcquire and a matching Release.
 */
namespace Amazon.CalmeNix.LogUploader;

internal interface ISingleInstanceGuard : IDisposable
{
    bool TryAcquire();
    void Release();
}
