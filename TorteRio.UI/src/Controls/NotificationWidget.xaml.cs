/*
 * Names two notification positions; TopRight is zero, so it is the default.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls;

public enum NotificationPlacement
{
    TopRight,
    TopCenter,
}
