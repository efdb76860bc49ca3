using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TorteRio.UI.Controls;

/// <summary>
/// Fluent System icon component. Renders a <see cref="Geometry"/> resource as a
/// <see cref="System.Windows.Shapes.Path"/> with a configurable size and fill brush.
///
/// Resolution priority for the visible geometry, given <see cref="Symbol"/> =
/// "Info", "WrenchScrew", "ChevronRight", etc.:
///
///   1. If <see cref="IsFilled"/> is <c>true</c> and the resources contain
///      a geometry keyed by "{Symbol}Filled", that geometry is used.
///   2. Otherwise the regular geometry keyed by "{Symbol}" is used.
///
/// If nothing matches (e.g. typo in <see cref="Symbol"/>), the control renders
/// nothing — no exception. This makes the control safe to use with data-bound
/// or user-supplied symbol names.
/// </summary>
public sealed class FluentIcon : Control
{
    public static readonly DependencyProperty SymbolProperty =
        DependencyProperty.Register(
            nameof(Symbol),
            typeof(string),
            typeof(FluentIcon),
            new FrameworkPropertyMetadata(
                defaultValue: null,
                flags: FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnSymbolOrFilledChanged));

    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register(
            nameof(Data),
            typeof(Geometry),
            typeof(FluentIcon),
            new FrameworkPropertyMetadata(
                defaultValue: null,
                flags: FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty SizeProperty =
        DependencyProperty.Register(
            nameof(Size),
            typeof(double),
            typeof(FluentIcon),
            new FrameworkPropertyMetadata(
                defaultValue: 16d,
                flags: FrameworkPropertyMetadataOptions.AffectsMeasure));

    public static readonly DependencyProperty BrushProperty =
        DependencyProperty.Register(
            nameof(Brush),
            typeof(Brush),
            typeof(FluentIcon),
            new FrameworkPropertyMetadata(
                defaultValue: null,
                flags: FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty IsFilledProperty =
        DependencyProperty.Register(
            nameof(IsFilled),
            typeof(bool),
            typeof(FluentIcon),
            new FrameworkPropertyMetadata(
                defaultValue: false,
                flags: FrameworkPropertyMetadataOptions.AffectsRender,
                propertyChangedCallback: OnSymbolOrFilledChanged));

    /// <summary>
    /// Symbol name, e.g. "Info", "WrenchScrew", "ChevronRight". Looked up in
    /// the resources in scope whenever it or <see cref="IsFilled"/> changes.
    /// </summary>
    public string Symbol
    {
        get => (string?)GetValue(SymbolProperty);
        set => SetValue(SymbolProperty, value);
    }

    /// <summary>
    /// Resolved geometry. Set internally from <see cref="Symbol"/> and
    /// <see cref="IsFilled"/>.
    /// </summary>
    public Geometry? Data
    {
        get => (Geometry?)GetValue(DataProperty);
        private set => SetValue(DataProperty, value);
    }

    /// <summary>
    /// Logical pixel size for both width and height. Defaults to 16.
    /// </summary>
    public double Size
    {
        get => (double)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    /// <summary>
    /// Fill brush for the rendered path.
    /// </summary>
    public Brush? Brush
    {
        get => (Brush?)GetValue(BrushProperty);
        set => SetValue(BrushProperty, value);
    }

    /// <summary>
    /// When <c>true</c> and a geometry keyed by "{Symbol}Filled" exists in the
    /// resources, that geometry is used instead of the regular one.
    /// </summary>
    public bool IsFilled
    {
        get => (bool)GetValue(IsFilledProperty);
        set => SetValue(IsFilledProperty, value);
    }

    /// <summary>
    /// Ties this type to its default style, so the control draws nothing unless a theme supplies a
    /// template keyed by FluentIcon.
    /// </summary>
    static FluentIcon()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FluentIcon), new FrameworkPropertyMetadata(typeof(FluentIcon)));
    }

    /// <summary>
    /// Shared callback for Symbol and IsFilled, so toggling either one re-runs the lookup and the
    /// filled/regular choice stays in step.
    /// </summary>
    private static void OnSymbolOrFilledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ResolveGeometry(d as FluentIcon);
    }

    /// <summary>
    /// Resolves Data from the resources in scope at call time. A resource added later, or an icon
    /// moved to another resource scope, is not picked up until Symbol or IsFilled changes again.
    /// </summary>
    private static void ResolveGeometry(FluentIcon? icon)
    {
        if (icon is null)
        {
            return;
        }

        string? symbol = icon.Symbol;
        // A null or empty Symbol returns early and leaves Data holding whatever geometry it had
        // before. Clearing Symbol does not blank the icon.
        if (string.IsNullOrEmpty(symbol))
        {
            return;
        }

        // Filled takes priority when requested AND the resource exists.
        if (icon.IsFilled)
        {
            // For example, Symbol "Info" with IsFilled true looks up "InfoFilled" first.
            string filledKey = symbol + "Filled";
            // A missing key, or a resource that is not a Geometry, falls through to the regular
            // lookup instead of failing.
            if (icon.TryFindResource(filledKey) is Geometry filled)
            {
                icon.Data = filled;
                return;
            }
        }

        // Otherwise fall back to the regular geometry keyed by symbol name.
        // Data becomes null when no Geometry matches, so an unknown symbol renders empty.
        icon.Data = icon.TryFindResource(symbol) as Geometry;
    }
}
