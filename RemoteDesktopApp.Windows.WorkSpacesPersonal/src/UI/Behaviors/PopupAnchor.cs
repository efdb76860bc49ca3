/*
 * Popup corner anchors, with None as the default zero value.
 */
using RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Behaviors;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Behaviors;

public enum PopupAnchor
{
    None,
    TopRight,
    TopLeft,
    BottomRight,
    BottomLeft
}
