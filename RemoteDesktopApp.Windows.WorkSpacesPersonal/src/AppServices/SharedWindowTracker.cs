namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

using System;
using System.Collections.Generic;
using System.Windows;
using RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Routes diagnostics from <see cref="SharedWindowTracker"/> to the launcher logger.
/// The logger is resolved on every call through <see cref="TelemetryHelper.GetLauncherLogger"/>
/// rather than cached.
/// </summary>
/// <remarks>
/// Never propagate — a logging failure here must not break the window flow.
/// </remarks>
internal static class WindowTrackerLog
{
    /// <summary>
    /// Logs a warning on the Launcher logger, swallowing any exception thrown by
    /// the logger itself.
    /// </summary>
    public static void Warn(string message)
    {
        try
        {
            TelemetryHelper.GetLauncherLogger().Warning(message);
        }
        catch
        {
            // Silently drop — callers on the UI thread must never crash.
        }
    }
}

/// <summary>
/// Tracks at most one window per concrete type, held weakly so tracking never keeps a closed window
/// alive.
/// </summary>
internal sealed class SharedWindowTracker
{
    private static readonly Lazy<SharedWindowTracker> _instance = new Lazy<SharedWindowTracker>(() => new SharedWindowTracker());

    /// <summary>
    /// Gets the singleton instance of this shared window tracker.
    /// </summary>
    public static SharedWindowTracker Instance => _instance.Value;

    private readonly Dictionary<Type, WeakReference<Window>> _windowRefs = new Dictionary<Type, WeakReference<Window>>();
    private readonly object _lock = new object();

    /// <summary>
    /// Hides the constructor so <see cref="Instance"/> is the only way to obtain the
    /// tracker.
    /// </summary>
    private SharedWindowTracker()
    {
    }

    public void Register<T>(T window) where T : Window
    {
        lock (_lock)
        {
            // Registering a second window of the same type replaces the first. The first stays
            // open but is no longer tracked.
            _windowRefs[typeof(T)] = new WeakReference<Window>(window);
        }

        // Removes the entry only if it still points at this window, so a replaced window closing
        // does not drop its successor.
        window.Closed += (_, _) =>
        {
            lock (_lock)
            {
                if (_windowRefs.TryGetValue(typeof(T), out var wr) &&
                    wr.TryGetTarget(out var w) && w == window)
                {
                    _windowRefs.Remove(typeof(T));
                }
            }
        };
    }

    public bool TryActivateExisting<T>() where T : Window
    {
        Window window;
        lock (_lock)
        {
            if (!_windowRefs.TryGetValue(typeof(T), out var windowRef) ||
                !windowRef.TryGetTarget(out window))
            {
                // Drops the entry only when the target is gone. When it is missing, the Remove
                // does nothing.
                _windowRefs.Remove(typeof(T));
                return false;
            }

            // Hidden-but-unreleased windows must not be resurrected by a stray activate.
            if (!window.IsVisible)
            {
                // The entry is kept, so GetOpenWindow also returns null while the window stays
                // hidden.
                return false;
            }
        }

        // The window may become hidden or close between queuing this lambda and running
        // it on the UI thread, so re-check IsVisible inside the dispatched frame and
        // swallow any exception from this transient activation request.
        window.Dispatcher.InvokeAsync(() =>
        {
            try
            {
                if (window.IsVisible)
                {
                    window.Activate();
                }
            }
            catch (Exception ex)
            {
                // Surface the swallow for diagnostics.
                WindowTrackerLog.Warn(
                    $"[SharedWindowTracker] Failed to activate {typeof(T).Name} — likely closed mid-activation: {ex.Message}");
            }
        });
        // Returns true once activation is queued, even if the window closes or hides before it
        // runs.
        return true;
    }

    public T GetOpenWindow<T>() where T : Window
    {
        lock (_lock)
        {
            if (!_windowRefs.TryGetValue(typeof(T), out var windowRef))
            {
                return null;
            }

            if (!windowRef.TryGetTarget(out var window))
            {
                _windowRefs.Remove(typeof(T));
                return null;
            }

            // A live but hidden window is reported as null and left in the dictionary.
            return (window.IsVisible ? window as T : null);
        }
    }
}
