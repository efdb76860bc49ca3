using System.Windows;
using System.Windows.Controls;

namespace TorteRio.UI.Controls;

/// <summary>
/// Centred loading overlay with an optional label. Drop into a
/// <see cref="Grid"/> alongside the content it covers and toggle
/// <see cref="UIElement.Visibility"/>.
///
/// Backdrop: when <see cref="ShowBackdrop"/> is <c>true</c> a backdrop is drawn
/// behind the loading card. Set it to <c>false</c> when the parent already
/// paints its own backdrop so the host does not get an extra haze on top of
/// its own.
/// </summary>
public sealed class FluentLoadingOverlay : Control
{
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(FluentLoadingOverlay),
            new FrameworkPropertyMetadata(defaultValue: null));

    /// <summary>
    /// Defaults to true, so an overlay draws its own backdrop unless the host opts out.
    /// </summary>
    public static readonly DependencyProperty ShowBackdropProperty =
        DependencyProperty.Register(
            nameof(ShowBackdrop),
            typeof(bool),
            typeof(FluentLoadingOverlay),
            new FrameworkPropertyMetadata(defaultValue: true));

    /// <summary>
    /// Optional headline shown with the spinner.
    /// </summary>
    public string Message
    {
        get => (string)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// When <c>true</c> a backdrop sits behind the loading card. Set to
    /// <c>false</c> when the host already supplies its own backdrop so the
    /// modal does not double-dim.
    /// </summary>
    public bool ShowBackdrop
    {
        get => (bool)GetValue(ShowBackdropProperty);
        set => SetValue(ShowBackdropProperty, value);
    }

    /// <summary>
    /// All visuals, including the spinner and backdrop, come from the theme template keyed by this
    /// type.
    /// </summary>
    static FluentLoadingOverlay()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FluentLoadingOverlay), new FrameworkPropertyMetadata(typeof(FluentLoadingOverlay)));
    }
}
