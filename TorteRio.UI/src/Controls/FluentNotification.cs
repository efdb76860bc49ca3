using System.Windows;
using System.Windows.Controls;
using TorteRio.UI.Dialogs;

namespace TorteRio.UI.Controls;

/// <summary>
/// A non-modal notification card with severity, optional title and message,
/// an optional action slot, and an optional close button. Designed to be
/// hosted in a <see cref="FluentNotificationHost"/> stack but also usable
/// standalone for inline notifications.
///
/// Severity is driven by <see cref="Kind"/> and reuses the existing
/// <see cref="DialogKind"/> enum, so toasts and modal dialogs stay aligned.
///
/// Clicking the template's close button raises <see cref="DismissedEvent"/>;
/// the host is expected to pick that up and remove the bound item from its
/// view-model collection.
/// </summary>
public sealed class FluentNotification : ContentControl
{
    public static readonly DependencyProperty KindProperty =
        DependencyProperty.Register(
            nameof(Kind),
            typeof(DialogKind),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: DialogKind.Info));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: null));

    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(
            nameof(Message),
            typeof(string),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: null));

    public static readonly DependencyProperty MessageToolTipProperty =
        DependencyProperty.Register(
            nameof(MessageToolTip),
            typeof(object),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: null));

    public static readonly DependencyProperty ActionContentProperty =
        DependencyProperty.Register(
            nameof(ActionContent),
            typeof(object),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: null));

    /// <summary>
    /// Defaults to true, so every toast shows a close button unless the caller turns it off.
    /// </summary>
    public static readonly DependencyProperty IsClosableProperty =
        DependencyProperty.Register(
            nameof(IsClosable),
            typeof(bool),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: true));

    public static readonly DependencyProperty AnimateEntranceProperty =
        DependencyProperty.Register(
            nameof(AnimateEntrance),
            typeof(bool),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: false));

    public static readonly DependencyProperty ShowProgressProperty =
        DependencyProperty.Register(
            nameof(ShowProgress),
            typeof(bool),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: false));

    /// <summary>
    /// Plain double with no coercion, so values outside 0 to 1 are stored exactly as given.
    /// </summary>
    public static readonly DependencyProperty ProgressProperty =
        DependencyProperty.Register(
            nameof(Progress),
            typeof(double),
            typeof(FluentNotification),
            new FrameworkPropertyMetadata(defaultValue: 0.0));

    /// <summary>
    /// Severity of the toast.
    /// </summary>
    public DialogKind Kind
    {
        get => (DialogKind)GetValue(KindProperty);
        set => SetValue(KindProperty, value);
    }

    /// <summary>
    /// Optional bold headline.
    /// </summary>
    public string? Title
    {
        get => (string?)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    /// <summary>
    /// Body text.
    /// </summary>
    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>
    /// Tooltip shown over the body content.
    /// </summary>
    public object? MessageToolTip
    {
        get => GetValue(MessageToolTipProperty);
        set => SetValue(MessageToolTipProperty, value);
    }

    /// <summary>
    /// Optional action slot — typically a small affordance such as "Retry"
    /// or "Open".
    /// </summary>
    public object? ActionContent
    {
        get => GetValue(ActionContentProperty);
        set => SetValue(ActionContentProperty, value);
    }

    /// <summary>
    /// When <c>true</c> the close button is rendered.
    /// </summary>
    public bool IsClosable
    {
        get => (bool)GetValue(IsClosableProperty);
        set => SetValue(IsClosableProperty, value);
    }

    /// <summary>
    /// When <c>true</c> the control plays an entrance animation.
    /// Off by default — set per-instance.
    /// </summary>
    public bool AnimateEntrance
    {
        get => (bool)GetValue(AnimateEntranceProperty);
        set => SetValue(AnimateEntranceProperty, value);
    }

    /// <summary>
    /// When <c>true</c> a thin progress bar is rendered, filled according to
    /// <see cref="Progress"/>.
    /// </summary>
    public bool ShowProgress
    {
        get => (bool)GetValue(ShowProgressProperty);
        set => SetValue(ShowProgressProperty, value);
    }

    /// <summary>
    /// Normalised progress in <c>[0.0, 1.0]</c>. Updated by callers.
    /// </summary>
    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    /// <summary>
    /// Bubbles, so a single handler on an ancestor such as the host can catch dismissals from every
    /// toast it contains.
    /// </summary>
    public static readonly RoutedEvent DismissedEvent =
        EventManager.RegisterRoutedEvent(
            nameof(Dismissed),
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(FluentNotification));

    /// <summary>
    /// Raised when the user clicks the close affordance. Bubbles up from the
    /// inner close button. Hosts subscribe here to remove the item from their
    /// backing collection.
    /// </summary>
    public event RoutedEventHandler Dismissed
    {
        add => AddHandler(DismissedEvent, value);
        remove => RemoveHandler(DismissedEvent, value);
    }

    /// <summary>
    /// Raise the <see cref="Dismissed"/> event. Called from the close button's
    /// click handler in <see cref="OnApplyTemplate"/>.
    /// </summary>
    internal void RaiseDismissed()
    {
        // The notification itself is the event source, so handlers can find the dismissed toast
        // and its DataContext through e.Source.
        RaiseEvent(new RoutedEventArgs(DismissedEvent, this));
    }

    static FluentNotification()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FluentNotification), new FrameworkPropertyMetadata(typeof(FluentNotification)));
    }

    /// <summary>
    /// Dismissal depends on a Button named PART_Close. If a template omits it or uses another type,
    /// no close click raises Dismissed.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        if (GetTemplateChild("PART_Close") is Button closeButton)
        {
            // Subscribed on each template application. Re-templating attaches the handler to the
            // new button, and the old button keeps its own.
            closeButton.Click += (_, _) => RaiseDismissed();
        }
    }
}
