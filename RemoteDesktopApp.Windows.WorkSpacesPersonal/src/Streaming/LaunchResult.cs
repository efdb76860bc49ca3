namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Streaming;

/// <summary>
/// Result of a workspace launch attempt.
/// </summary>
public enum LaunchResult
{
    /// <summary>
    /// Successfully retrieved all launch parameters.
    /// </summary>
    Success,

    /// <summary>
    /// Missing Allocate response.
    /// </summary>
    MissingAllocateResponse,

    /// <summary>
    /// Missing DCV Session ID in allocate response.
    /// </summary>
    MissingDcvSessionId,

    /// <summary>
    /// Missing Auth Token in allocate response.
    /// </summary>
    MissingAuthToken,

    /// <summary>
    /// Missing Endpoints in allocate response.
    /// </summary>
    MissingEndpoints,

    /// <summary>
    /// DCV client failed to start.
    /// </summary>
    DcvStartFailed,
}
