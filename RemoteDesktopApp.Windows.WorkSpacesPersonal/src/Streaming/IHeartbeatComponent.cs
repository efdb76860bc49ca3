/*
 * StartAsync returns void, so callers cannot await it; failures are reported through the Failed
 * event as a string.
 */
using System;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

public interface IHeartbeatComponent : IDisposable
{
    event Action<string> Failed;
    void StartAsync();
    void Stop();
}
