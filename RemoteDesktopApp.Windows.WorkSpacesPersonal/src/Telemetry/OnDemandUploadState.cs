using Amazon.CalmeNix.LogUploader.OnDemand;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Immutable snapshot of upload state. The ViewModel subscribes via
/// OnDemandUploadOrchestrator.StateChanged.
/// </summary>
public sealed record OnDemandUploadState
{
    /// <summary>
    /// There is one shared Idle instance, which is fine because the record can't be changed. `with`
    /// copies leave it untouched.
    /// </summary>
    public static OnDemandUploadState Idle { get; } = new() { Status = OnDemandUploadStatus.Idle };

    public OnDemandUploadStatus Status { get; init; }
    public OnDemandUploadProgress? Progress { get; init; }
    public OnDemandUploadResult? Result { get; init; }
    /// <summary>
    /// This holds either NotSignedInErrorKey, the uploader's error message or an exception message,
    /// so consumers should check for the key before showing the text.
    /// </summary>
    public string? ErrorMessage { get; init; }
}
