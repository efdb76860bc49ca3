using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls;

/// <summary>
/// An <see cref="ItemsControl"/> that stacks bound <see cref="FluentNotification"/>
/// items. Toasts are added by appending to the bound collection and removed by
/// removing; the toast's <see cref="FluentNotification.Dismissed"/> event lets
/// the user clear them early.
/// </summary>
public sealed class FluentNotificationHost : ItemsControl
{
    /// <summary>
    /// The host only stores the placement. The theme template decides where each value places the
    /// stack.
    /// </summary>
    public static readonly DependencyProperty PlacementProperty =
        DependencyProperty.Register(
            nameof(Placement),
            typeof(NotificationPlacement),
            typeof(FluentNotificationHost),
            new FrameworkPropertyMetadata(defaultValue: NotificationPlacement.TopRight));

    /// <summary>
    /// Where the notification stack is placed. Defaults to
    /// <see cref="NotificationPlacement.TopRight"/>.
    /// </summary>
    public NotificationPlacement Placement
    {
        get => (NotificationPlacement)GetValue(PlacementProperty);
        set => SetValue(PlacementProperty, value);
    }

    static FluentNotificationHost()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FluentNotificationHost), new FrameworkPropertyMetadata(typeof(FluentNotificationHost)));
    }
}
