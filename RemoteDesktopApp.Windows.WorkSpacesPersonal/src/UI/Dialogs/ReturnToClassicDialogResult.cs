using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Dialogs;

/// <summary>
/// Result of the return-to-classic dialog.
/// </summary>
public enum ReturnToClassicDialogResult
{
    /// <summary>Dialog was closed.</summary>
    Closed,
    /// <summary>User selected the "switch to the Classic Client" row.</summary>
    Primary,
    /// <summary>User selected the "stay on the new experience" row.</summary>
    Secondary,
}
