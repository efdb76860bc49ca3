using RemoteDesktopApp.Windows.WorkSpacesPersonal.Constants;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Messages;

/// <summary>
/// Values sent in <see cref="ConnectionStatusMessage"/> while a workspace is allocated.
/// </summary>
public static class ConnectionMessageTypes
{
    public const string StartingWorkSpace = WorkflowConstants.StatusStartingWorkSpace;
    public const string ConnectingWorkSpace = WorkflowConstants.StatusConnectingWorkSpace;
}
