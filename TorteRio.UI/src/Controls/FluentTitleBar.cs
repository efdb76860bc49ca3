using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TorteRio.UI.Controls;

/// <summary>
/// Custom application title bar with optional icon, title, flexible action slot,
/// and a minimize/maximize/close button set.
///
/// Intended for host windows with <c>WindowStyle="None"</c>. The template's
/// named buttons (<c>PART_Minimize</c>, <c>PART_Maximize</c>, <c>PART_Close</c>)
/// change the host window's state or close it, and the <c>PART_DragRegion</c>
/// element lets the user drag the window.
/// </summary>
public sealed class FluentTitleBar : Control
{
    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: null));

    public static readonly DependencyProperty IconSourceProperty =
        DependencyProperty.Register(
            nameof(IconSource),
            typeof(ImageSource),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: null));

    public static readonly DependencyProperty ActionsProperty =
        DependencyProperty.Register(
            nameof(Actions),
            typeof(object),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: null));

    public static readonly DependencyProperty ShowMinMaxButtonsProperty =
        DependencyProperty.Register(
            nameof(ShowMinMaxButtons),
            typeof(bool),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: true));

    public static readonly DependencyProperty MinimizeTooltipProperty =
        DependencyProperty.Register(
            nameof(MinimizeTooltip),
            typeof(string),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: string.Empty));

    public static readonly DependencyProperty MaximizeTooltipProperty =
        DependencyProperty.Register(
            nameof(MaximizeTooltip),
            typeof(string),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: string.Empty));

    public static readonly DependencyProperty CloseTooltipProperty =
        DependencyProperty.Register(
            nameof(CloseTooltip),
            typeof(string),
            typeof(FluentTitleBar),
            new FrameworkPropertyMetadata(defaultValue: string.Empty));

    /// <summary>
    /// Window title shown next to the icon at the left of the bar.
    /// </summary>
    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Optional <see cref="ImageSource"/> rendered next to <see cref="Title"/>.
    /// </summary>
    public ImageSource? IconSource
    {
        get => (ImageSource?)GetValue(IconSourceProperty);
        set => SetValue(IconSourceProperty, value);
    }

    /// <summary>
    /// Action slot — typically a row of buttons. Does not include the
    /// minimize/maximize/close buttons.
    /// </summary>
    public object? Actions
    {
        get => GetValue(ActionsProperty);
        set => SetValue(ActionsProperty, value);
    }

    /// <summary>
    /// When <c>true</c> the minimize / maximize buttons are rendered and a
    /// double-click on the drag region toggles maximize. Set to <c>false</c>
    /// for windows the user shouldn't be able to minimize or maximize.
    /// </summary>
    public bool ShowMinMaxButtons
    {
        get => (bool)GetValue(ShowMinMaxButtonsProperty);
        set => SetValue(ShowMinMaxButtonsProperty, value);
    }

    public string MinimizeTooltip
    {
        get => (string)GetValue(MinimizeTooltipProperty);
        set => SetValue(MinimizeTooltipProperty, value);
    }

    public string MaximizeTooltip
    {
        get => (string)GetValue(MaximizeTooltipProperty);
        set => SetValue(MaximizeTooltipProperty, value);
    }

    public string CloseTooltip
    {
        get => (string)GetValue(CloseTooltipProperty);
        set => SetValue(CloseTooltipProperty, value);
    }

    static FluentTitleBar()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FluentTitleBar), new FrameworkPropertyMetadata(typeof(FluentTitleBar)));
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Bind the template's named buttons on every OnApplyTemplate. We use
        // direct event handlers (rather than ICommand) because the buttons
        // target the parent window.
        HookButton("PART_Minimize", OnMinimize);
        // Each part is optional, and a missing name or a non-Button element is skipped without an
        // error.
        HookButton("PART_Maximize", OnMaximize);
        HookButton("PART_Close", OnClose);

        // Drag region: bind a MouseLeftButtonDown handler so the user can drag
        // the window by the empty title-bar surface. A double-click toggles
        // maximize.
        if (GetTemplateChild("PART_DragRegion") is FrameworkElement dragRegion)
        {
            // Hooks MouseLeftButtonDown, so the handler only sees left presses. A double-click
            // arrives here as ClickCount 2.
            dragRegion.MouseLeftButtonDown += OnDragRegionMouseDown;
        }
    }

    private void HookButton(string name, RoutedEventHandler handler)
    {
        if (GetTemplateChild(name) is Button btn)
        {
            btn.Click += handler;
        }
    }

    /// <summary>
    /// Resolved on every call, so the buttons act on whichever window holds the bar at click time.
    /// Null while the bar is not in a window.
    /// </summary>
    private Window? HostWindow => Window.GetWindow(this);

    private void OnMinimize(object sender, RoutedEventArgs e)
    {
        if (HostWindow is { } window)
        {
            window.WindowState = WindowState.Minimized;
        }
    }

    private void OnMaximize(object sender, RoutedEventArgs e)
    {
        if (HostWindow is { } window)
        {
            // A second click while already maximized restores.
            window.WindowState = window.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
    }

    private void OnClose(object sender, RoutedEventArgs e)
    {
        HostWindow?.Close();
    }

    private void OnDragRegionMouseDown(object sender, MouseButtonEventArgs e)
    {
        // A double-click is handled before the drag, so a drag never starts on it. When the
        // min/max buttons are hidden, a double-click falls through to DragMove instead of toggling
        // maximize.
        if (e.ClickCount == 2 && ShowMinMaxButtons)
        {
            OnMaximize(sender, new RoutedEventArgs());
            return;
        }

        if (e.ChangedButton == MouseButton.Left && HostWindow is { } window)
        {
            // DragMove needs the left button held down, which is why ChangedButton is checked
            // first.
            window.DragMove();
        }
    }
}
