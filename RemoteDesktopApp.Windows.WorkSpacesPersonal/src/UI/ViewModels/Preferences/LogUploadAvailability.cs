using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.ViewModels.Preferences;

/// <summary>
/// Outcome of the log-upload availability gate evaluated on the Preferences view.
/// </summary>
public enum LogUploadAvailability
{
    /// <summary>Send path is reachable: regcode present, region supported, admin flag on.</summary>
    Available,

    /// <summary>
    /// No current registration regcode.
    /// </summary>
    NoRegistrationCode,

    /// <summary>
    /// Current registration maps to a region where log upload is not supported.
    /// </summary>
    RegionNotSupported,

    /// <summary>
    /// Log upload is disabled by admin/cobranding policy for the current regcode.
    /// </summary>
    AdminDisabled,
}
