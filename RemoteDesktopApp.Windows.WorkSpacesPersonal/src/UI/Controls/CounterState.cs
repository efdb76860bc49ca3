using System.Windows;
using System.Windows.Controls;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Controls;

/// <summary>
/// Counter badge state that maps to a color-pair (background, text) in the visual tree.
/// </summary>
public enum CounterState
{
    /// <summary>
    /// Normal, Warning and OverLimit follow the saved-registration limits of 47 and 50.
    /// </summary>
    Normal,
    Warning,
    OverLimit,
}
