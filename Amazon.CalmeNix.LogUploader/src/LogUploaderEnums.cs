namespace Amazon.CalmeNix.LogUploader;

/// <summary>
/// These are the operations a lifecycle error can be reported against.
/// </summary>
public enum LogUploaderLifecycleOperation
{
    Start,
    Stop
}

/// <summary>
/// Proxy configuration type for HTTP clients.
/// </summary>
public enum LogUploaderProxyType
{
    /// <summary>No proxy — direct connection.</summary>
    NoProxy,
    /// <summary>Use the system proxy settings.</summary>
    SystemProxy,
    /// <summary>Use an explicitly configured proxy.</summary>
    CustomProxy
}

/// <summary>
/// Disabled means Start found uploads switched off.
/// </summary>
public enum LogUploaderStartResult
{
    Started,
    AlreadyRunning,
    Disabled
}
