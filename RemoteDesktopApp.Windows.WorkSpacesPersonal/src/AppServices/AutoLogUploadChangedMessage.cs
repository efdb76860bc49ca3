using CommunityToolkit.Mvvm.Messaging.Messages;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.AppServices;

/// <summary>
///     Message broadcast when auto log upload state changes.
/// </summary>
public sealed class AutoLogUploadChangedMessage
{
    /// <summary>
    ///     Whether auto log upload was enabled (true) or disabled (false).
    /// </summary>
    public bool Enabled { get; init; }
}
