using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

/// <summary>
/// State of the <c>Send logs to Amazon WorkSpaces</c> button.
/// </summary>
public enum SendLogsState
{
    /// <summary>No upload is in flight.</summary>
    Ready,

    /// <summary>Upload is in flight.</summary>
    Uploading,

    /// <summary>Most recent upload was confirmed.</summary>
    Sent,
}
