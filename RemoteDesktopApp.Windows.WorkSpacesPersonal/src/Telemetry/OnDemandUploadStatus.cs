namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Telemetry;

/// <summary>
/// Outcome status for a single on-demand log upload attempt.
/// </summary>
public enum OnDemandUploadStatus
{
    /// <summary>Slot is free; no upload has been started in this process.</summary>
    Idle,

    /// <summary>Upload is in flight.</summary>
    InProgress,

    /// <summary>Most recent completed upload was confirmed.</summary>
    Succeeded,

    /// <summary>Most recent completed upload failed.</summary>
    Failed,

    /// <summary>Most recent upload was cancelled.</summary>
    Cancelled,
}
