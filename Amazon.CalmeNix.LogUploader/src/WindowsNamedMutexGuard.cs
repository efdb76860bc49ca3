using System;
using System.Threading;

namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// Windows-specific single-instance guard backed by a named Mutex.
/// A named Mutex is a kernel object that is released on process termination - even on
/// crash - so no explicit cleanup logic is needed on abnormal exit.
/// </summary>
internal sealed class WindowsNamedMutexGuard : ISingleInstanceGuard, IDisposable
{
    private readonly string _mutexName;
    private readonly int _timeoutMs;
    private Mutex? _mutex;
    private bool _acquired;

    public WindowsNamedMutexGuard(string mutexName, int timeoutMs)
    {
        _mutexName = mutexName;
        _timeoutMs = timeoutMs;
    }

    public bool TryAcquire()
    {
        // Reset the handle each attempt in case a previous Release left _mutex set.
        _mutex?.Dispose();
        // initiallyOwned is false, so ownership is taken only by WaitOne; the name makes the mutex
        // shared across processes.
        _mutex = new Mutex(initiallyOwned: false, name: _mutexName);

        try
        {
            // WaitOne blocks for up to MutexTimeoutMs; false means another instance held it for
            // the whole wait.
            _acquired = _mutex.WaitOne(_timeoutMs);
            return _acquired;
        }
        catch (AbandonedMutexException)
        {
            // Previous owner died without releasing - treat as acquired.
            _acquired = true;
            // On an abandoned mutex, WaitOne has already granted ownership to this thread, so it
            // must still be released later.
            return true;
        }
    }

    public void Release()
    {
        if (_acquired)
        {
            // ReleaseMutex must run on the thread that acquired the mutex, or it throws
            // ApplicationException.
            try { _mutex?.ReleaseMutex(); }
            catch (ApplicationException) { /* already released - safe to ignore */ }
            _acquired = false;
        }
    }

    public void Dispose()
    {
        Release();
        // Release runs first so the handle is never disposed while still owned.
        _mutex?.Dispose();
    }
}
