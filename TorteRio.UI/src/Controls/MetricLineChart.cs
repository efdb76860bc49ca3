using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using TorteRio.UI.Converters;

namespace TorteRio.UI.Controls;

/// <summary>
/// Lightweight line-series chart that draws samples via <see cref="DrawingContext"/>.
/// Draws a bordered plot area with value labels on the left, time labels on the
/// bottom, and a filled area + polyline for the samples.
/// </summary>
public class MetricLineChart : FrameworkElement
{
    // -- Layout geometry in DIPs --------------------------------------------------
    private const double MinLeftGutter = 30;
    private const double BottomGutter = 22;
    private const double TopPadding = 8;
    private const double RightPadding = 10;
    private const double AxisFontSize = 10;
    private const double LineThickness = 1.5;
    private const double LabelGap = 6;
    private const double TopOffset = 1;
    private const double LineWidth = 1;         // grid / axis pen width in DIPs
    private const double TickLength = 4;        // length of the little ticks that touch the axis lines
    private const double TimeLabelOffset = 3;   // gap between bottom axis line and top of time label
    private const double AxisTitleWidth = 14;   // left gutter reserved for the rotated unit title
    private static readonly double[] PeakDottedLine = { 2, 2 }; // close-spaced dot for peak reference line
    private static readonly double[] AverageDottedLine = { 6, 3 }; // longer-dash for average reference line

    private const double DefaultHeight = 130;

    /// <summary>Seconds represented by each stored sample.</summary>
    private const double SecondsPerSample = 1;

    /// <summary>Numeric format string applied to axis value labels.</summary>
    private const string ValueLabelFormat = "0.#";

    /// <summary>Fractional headroom added above the maximum value when <see cref="AutoScaleYAxis"/> is <c>true</c>.</summary>
    private const double SlackFraction = 0.12;

    /// <summary>Alpha applied to the health color for the filled area under the line.</summary>
    private const double AreaOpacity = 0.22;

    private static readonly MetricHealthStatusToColorConverter LineColorConverter = new();

    // -- Theme brush fallbacks ----------------------------------------------------
    private static readonly SolidColorBrush FallbackAxisBrush =
        new(System.Windows.Media.Color.FromRgb(97, 97, 97));
    private static readonly SolidColorBrush FallbackGridBrush =
        new(System.Windows.Media.Color.FromRgb(198, 198, 198));
    private static readonly SolidColorBrush FallbackBorderBrush =
        new(System.Windows.Media.Color.FromRgb(209, 209, 209));
    private static readonly SolidColorBrush FallbackPlotBackgroundBrush =
        new(System.Windows.Media.Color.FromRgb(235, 235, 235));

    public static readonly DependencyProperty ValuesProperty =
        DependencyProperty.Register(
            nameof(Values),
            typeof(IEnumerable<double>),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnValuesChanged));

    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register(
            nameof(Minimum),
            typeof(double),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty MaximumProperty =
        DependencyProperty.Register(
            nameof(Maximum),
            typeof(double),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty HealthProperty =
        DependencyProperty.Register(
            nameof(Health),
            typeof(MetricHealthStatus),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(MetricHealthStatus.Unknown, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty UnitProperty =
        DependencyProperty.Register(
            nameof(Unit),
            typeof(string),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty AutoScaleYAxisProperty =
        DependencyProperty.Register(
            nameof(AutoScaleYAxis),
            typeof(bool),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty SecondsSuffixProperty =
        DependencyProperty.Register(
            nameof(SecondsSuffix),
            typeof(string),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty MinutesSuffixProperty =
        DependencyProperty.Register(
            nameof(MinutesSuffix),
            typeof(string),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty HoursSuffixProperty =
        DependencyProperty.Register(
            nameof(HoursSuffix),
            typeof(string),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty NowLabelProperty =
        DependencyProperty.Register(
            nameof(NowLabel),
            typeof(string),
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

    private INotifyCollectionChanged? _observedCollection;

    static MetricLineChart()
    {
        // The fallback brushes are static and shared by every chart instance. Freezing them makes
        // them read-only so that sharing is allowed.
        FallbackAxisBrush.Freeze();
        FallbackGridBrush.Freeze();
        FallbackBorderBrush.Freeze();
        FallbackPlotBackgroundBrush.Freeze();

        // Without a set height the chart still keeps 130 DIPs of vertical room.
        FrameworkElement.MinHeightProperty.OverrideMetadata(
            typeof(MetricLineChart),
            new FrameworkPropertyMetadata(DefaultHeight));
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // An unbounded width asks for no width so the parent decides it; an unbounded height falls
        // back to the 130 DIP default.
        var width = double.IsPositiveInfinity(availableSize.Width) ? 0 : availableSize.Width;
        var height = double.IsPositiveInfinity(availableSize.Height) ? DefaultHeight : availableSize.Height;
        return new Size(width, height);
    }

    public IEnumerable<double>? Values
    {
        get => (IEnumerable<double>?)GetValue(ValuesProperty);
        set => SetValue(ValuesProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public MetricHealthStatus Health
    {
        get => (MetricHealthStatus)GetValue(HealthProperty);
        set => SetValue(HealthProperty, value);
    }

    public string Unit
    {
        get => (string)GetValue(UnitProperty);
        set => SetValue(UnitProperty, value);
    }

    public bool AutoScaleYAxis
    {
        get => (bool)GetValue(AutoScaleYAxisProperty);
        set => SetValue(AutoScaleYAxisProperty, value);
    }

    public string SecondsSuffix
    {
        get => (string)GetValue(SecondsSuffixProperty);
        set => SetValue(SecondsSuffixProperty, value);
    }

    public string MinutesSuffix
    {
        get => (string)GetValue(MinutesSuffixProperty);
        set => SetValue(MinutesSuffixProperty, value);
    }

    public string HoursSuffix
    {
        get => (string)GetValue(HoursSuffixProperty);
        set => SetValue(HoursSuffixProperty, value);
    }

    public string NowLabel
    {
        get => (string)GetValue(NowLabelProperty);
        set => SetValue(NowLabelProperty, value);
    }

    private static void OnValuesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var chart = (MetricLineChart)d;
        chart.RebindCollection(e.OldValue as INotifyCollectionChanged, e.NewValue as INotifyCollectionChanged);
    }

    private void RebindCollection(INotifyCollectionChanged? oldValue, INotifyCollectionChanged? newValue)
    {
        // Setting the same collection again returns here, so the handler is never attached twice.
        if (ReferenceEquals(_observedCollection, newValue))
        {
            return;
        }

        if (_observedCollection is not null)
        {
            // Detach from the previous collection so an old source no longer triggers redraws of
            // this chart.
            _observedCollection.CollectionChanged -= OnCollectionChanged;
        }

        _observedCollection = newValue;

        if (_observedCollection is not null)
        {
            _observedCollection.CollectionChanged += OnCollectionChanged;
        }
    }

    /// <summary>
    /// Any add, remove or reset only schedules a repaint. OnRender takes a fresh snapshot of
    /// Values.
    /// </summary>
    private void OnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext dc)
    {
        double w = ActualWidth;
        double h = ActualHeight;
        // Before layout, or when collapsed, there is no surface to draw on.
        if (w <= 0 || h <= 0) return;

        var dpiScale = VisualTreeHelper.GetDpi(this);
        double pixelsPerDip = dpiScale.PixelsPerDip;
        var typeface = new Typeface("Segoe UI");

        // Snapshot the latest IEnumerable<double> into an array so we don't enumerate the
        // source collection repeatedly while drawing.
        double[] samples = Values?.ToArray() ?? Array.Empty<double>();

        double realMin = Minimum;
        double scaleMax;
        if (AutoScaleYAxis)
        {
            // With no samples the top of the scale comes from Maximum. For example, Minimum 0 and
            // peak sample 50 give 50 + 50 * 0.12 = 56 as the top of the axis.
            double dataMax = samples.Length > 0 ? samples.Max() : Maximum;
            if (dataMax <= realMin)
            {
                // When every sample is at or below the minimum, the span is forced to at least 1.
                // Otherwise mapY would divide by zero.
                dataMax = realMin + 1;
            }

            scaleMax = dataMax + (dataMax - realMin) * SlackFraction;
        }
        else
        {
            scaleMax = Maximum;
            if (scaleMax <= realMin)
            {
                // The same guard applies here, so a Maximum at or below Minimum still yields a
                // non-zero span.
                scaleMax = realMin + 1;
            }
        }

        // Midpoint bisecting vertically between the real minimum and (possibly headroom-padded)
        // maximum; pre-computed so the gutter-width measurement and the drawing pass agree.
        double midpoint = (realMin + scaleMax) / 2;

        // Show the unit symbol when set; leave the gutter otherwise.
        bool hasTitle = !string.IsNullOrEmpty(Unit);
        double titleSymbolColumnWidth = hasTitle ? AxisTitleWidth : 0;

        // Widest rendered value label (maximum / middle / minimum) determines the left axis gutter.
        double[] axisValues = { realMin, midpoint, scaleMax };
        // The gutter is never narrower than 30 DIPs. Each label reserves its text width plus the 4
        // DIP tick and 6 DIP gap, matching where DrawValueLabel places it.
        double maxLabelWidth = MinLeftGutter;
        foreach (double labelValue in new double[] { scaleMax, midpoint, realMin })
        {
            var measured = MakeText(FormatNumber(labelValue), typeface, pixelsPerDip);
            maxLabelWidth = Math.Max(maxLabelWidth, measured.Width + TickLength + LabelGap);
        }

        // The rotated unit title column sits left of the value labels. It is added only when a
        // Unit is set.
        double leftGutter = titleSymbolColumnWidth + maxLabelWidth;
        double topGutter = TopPadding;

        double plotRight = w - RightPadding;
        double plotBottom = h - BottomGutter;

        double plotWidth = plotRight - leftGutter;
        double plotHeight = plotBottom - topGutter;

        // If the control is smaller than the gutters and padding there is no plot area, so nothing
        // is drawn.
        if (plotWidth <= 0 || plotHeight <= 0) return;

        Func<double, double> mapY = value =>
        {
            // Values outside the scale are clamped to the plot edges rather than drawn outside the
            // box. The span is non-zero because of the guards above.
            double num = Math.Clamp(value - realMin, 0, scaleMax - realMin);
            return plotBottom - (num / (scaleMax - realMin)) * plotHeight;
        };

        // -------------------------------------------------------------------
        // Axis-box drawing.
        // -------------------------------------------------------------------
        var gridPen = new Pen(ResolveGridBrush(), LineWidth);
        gridPen.Freeze();
        var axisPen = new Pen(ResolveAxisBrush(), LineWidth);
        axisPen.Freeze();
        var borderPen = new Pen(ResolveBorderBrush(), LineWidth);
        borderPen.Freeze();

        // Fill plot background first so everything else stacks on top.
        var plotBackgroundBrush = ResolvePlotBackgroundBrush();
        dc.DrawRectangle(plotBackgroundBrush, null,
            new Rect(leftGutter, topGutter, plotWidth, plotHeight));

        // Time waypoints derived from sample count.
        double totalSeconds = samples.Length > 1
            ? (samples.Length - 1) * SecondsPerSample
            : 0;

        var timeTicks = GenerateTimeTicks(totalSeconds).ToList();

        // Horizontal gridlines at min / mid / max + short left ticks touching the axis.
        foreach (double v in axisValues)
        {
            double y = mapY(v);
            dc.DrawLine(gridPen, new Point(leftGutter, y), new Point(plotRight, y));

            // Tiny tick at the axis so the left edge really is an axis and not a decorative line.
            dc.DrawLine(axisPen,
                new Point(leftGutter - TickLength, y),
                new Point(leftGutter, y));

            DrawValueLabel(dc, typeface, pixelsPerDip, v, leftGutter, y);
        }

        // Vertical gridlines + short bottom ticks touching the axis.
        foreach (var tick in timeTicks)
        {
            double secondsAgo = tick.Seconds;
            // Tick seconds are measured back from the newest sample, so 0 lands on the right edge.
            double x = MapTimeSecondsAgoToX(secondsAgo, plotRight, plotWidth, totalSeconds);
            dc.DrawLine(gridPen, new Point(x, topGutter), new Point(x, plotBottom));

            // Tiny tick at the axis so the bottom edge really is an axis.
            dc.DrawLine(axisPen,
                new Point(x, plotBottom),
                new Point(x, plotBottom + TickLength));
        }

        // Polyline rendering.
        if (samples.Length >= 2)
        {
            // The area and line are drawn before the border so the border stays on top.
            DrawSeries(dc, samples, plotBottom, seconds => MapTimeSecondsAgoToX(seconds, plotRight, plotWidth, totalSeconds), mapY);

            // Horizontal reference lines for the current run's peak and average.
            DrawValueReferenceLine(dc, samples.Max(), mapY, leftGutter, plotRight, new DashStyle(PeakDottedLine, 0));
            DrawValueReferenceLine(dc, samples.Average(), mapY, leftGutter, plotRight, new DashStyle(AverageDottedLine, 0));
        }

        // Axis box drawn last so the polyline's filled area never clips the outline.
        dc.DrawRectangle(null, borderPen,
            new Rect(leftGutter, topGutter, plotWidth, plotHeight));

        // Time labels along the bottom axis.
        DrawTimeLabels(dc, typeface, pixelsPerDip, timeTicks, seconds => MapTimeSecondsAgoToX(seconds, plotRight, plotWidth, totalSeconds), leftGutter, plotRight, plotBottom);

        // Rotate the shared unit title in the far-left gutter.
        if (hasTitle)
        {
            DrawYAxisTitle(dc, typeface, pixelsPerDip, titleSymbolColumnWidth, topGutter, plotBottom);
        }
    }

    private void DrawSeries(
        DrawingContext dc,
        double[] samples,
        double plotBottom,
        Func<double, double> mapX,
        Func<double, double> mapY)
    {
        // Index 0 is the oldest sample. Its seconds-ago value is Length - 1, which places it at
        // the left edge. The last index is 0 seconds ago, at the right edge.
        double Seconds(int i) => (samples.Length - 1 - i) * SecondsPerSample;
        double SampleX(int i) => mapX(Seconds(i));

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            // Closed area from the oldest sample's baseline, along the samples, back to the newest baseline.
            double newestX = mapX(0);
            // mapX(0) is the right edge (newest) and mapX(total) is the left edge (oldest). The
            // figure starts on the left baseline, runs through the samples, and closes back down
            // to the right baseline.
            double oldestX = mapX((samples.Length - 1) * SecondsPerSample);

            ctx.BeginFigure(new Point(oldestX, plotBottom), true, true);

            var segmentPoints = new Point[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                segmentPoints[i] = new Point(SampleX(i), mapY(samples[i]));
            }
            // The area's segments are unstroked so the fill has no outline. The visible line is a
            // separate geometry drawn on top.
            ctx.PolyLineTo(segmentPoints, isStroked: false, isSmoothJoin: false);

            ctx.LineTo(new Point(newestX, plotBottom), isStroked: false, isSmoothJoin: false);
        }

        geometry.Freeze();
        dc.DrawGeometry(ResolveAreaBrush(), null, geometry);

        var lineGeometry = new StreamGeometry();
        using (var ctx = lineGeometry.Open())
        {
            ctx.BeginFigure(new Point(SampleX(0), mapY(samples[0])), isFilled: false, isClosed: false);
            var segmentPoints = new Point[samples.Length - 1];
            for (int i = 1; i < samples.Length; i++)
            {
                segmentPoints[i - 1] = new Point(SampleX(i), mapY(samples[i]));
            }

            // Smooth joins plus round caps and joins on the pen keep sharp sample-to-sample
            // changes from showing spiky corners.
            ctx.PolyLineTo(segmentPoints, isStroked: true, isSmoothJoin: true);
        }

        lineGeometry.Freeze();

        var linePen = new Pen(ResolveLineBrush(), LineThickness)
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        };
        linePen.Freeze();

        dc.DrawGeometry(null, linePen, lineGeometry);
    }

    /// <summary>
    /// Resolves the brush that drives the series line from the current health status,
    /// falling back to gray when the converter yields no brush.
    /// </summary>
    private Brush ResolveLineBrush()
    {
        // Any non-Brush result from the converter, including null, ends up as gray.
        Brush? brush = LineColorConverter.Convert(Health, typeof(Brush), null, new CultureInfo("en")) as Brush;
        return brush ?? System.Windows.Media.Brushes.Gray;
    }

    /// <summary>Translucent version of the line brush so the filled area reads as a background wash.</summary>
    private Brush ResolveAreaBrush()
    {
        // Only a solid brush has a single colour to reuse. Any other brush type falls back to
        // gray.
        Color logicalColor = (ResolveLineBrush() as SolidColorBrush)?.Color ?? Colors.Gray;
        // The vertical gradient runs from 22% alpha at the top (0.22 * 255 = 56.1, truncated to
        // 56) to fully transparent at the bottom.
        var brush = new LinearGradientBrush(
            System.Windows.Media.Color.FromArgb((byte)(AreaOpacity * 255), logicalColor.R, logicalColor.G, logicalColor.B),
            System.Windows.Media.Color.FromArgb(0, logicalColor.R, logicalColor.G, logicalColor.B),
            new Point(0.5, 0.0),
            new Point(0.5, 1.0));
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Lookup order is this element's resource scope, then the application's resources, then the
    /// frozen built-in fallback. The chart therefore still renders with no theme loaded.
    /// </summary>
    private Brush ResolveGridBrush() =>
        TryFindResource("Brand.Chart.Grid") as Brush
        ?? Application.Current?.TryFindResource("Brand.Chart.Grid") as Brush
        ?? FallbackGridBrush;

    private Brush ResolveAxisBrush() =>
        TryFindResource("Brand.Text.Secondary") as Brush
        ?? Application.Current?.TryFindResource("Brand.Text.Secondary") as Brush
        ?? FallbackAxisBrush;

    private Brush ResolvePlotBackgroundBrush() =>
        TryFindResource("Brand.Chart.Background") as Brush
        ?? Application.Current?.TryFindResource("Brand.Chart.Background") as Brush
        ?? FallbackPlotBackgroundBrush;

    private Brush ResolveBorderBrush() =>
        TryFindResource("Brand.Chart.Border") as Brush
        ?? Application.Current?.TryFindResource("Brand.Chart.Border") as Brush
        ?? FallbackBorderBrush;

    /// <summary>
    /// Draws a 1px horizontal reference line at the value-aligned Y position in the line colour.
    /// Used for the current run's peak and average marks; the caller controls the dash style.
    /// </summary>
    private void DrawValueReferenceLine(
        DrawingContext dc,
        double value,
        Func<double, double> mapY,
        double plotLeft,
        double plotRight,
        DashStyle dashStyle)
    {
        double y = mapY(value);
        // The reference lines share the series colour, so they change together with Health.
        var pen = new Pen(ResolveLineBrush(), LineWidth) { DashStyle = dashStyle };
        pen.Freeze();
        dc.DrawLine(pen, new Point(plotLeft, y), new Point(plotRight, y));
    }

    /// <summary>
    /// Formats a value label as rounded digits only, with no unit suffix. The unit symbol is shown
    /// once as the axis title so we don't repeat it at every value tick.
    /// </summary>
    private string FormatNumber(double value) => value.ToString(ValueLabelFormat, CultureInfo.CurrentCulture);

    private FormattedText MakeText(string text, Typeface typeface, double pixelsPerDip) =>
        new(
            text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeface,
            AxisFontSize,
            ResolveAxisBrush(),
            pixelsPerDip);

    private void DrawValueLabel(
        DrawingContext dc,
        Typeface typeface,
        double pixelsPerDip,
        double value,
        double plotLeft,
        double centerY)
    {
        var text = MakeText(FormatNumber(value), typeface, pixelsPerDip);
        double x = plotLeft - TickLength - LabelGap - text.Width;
        double y = centerY - text.Height / 2;
        // A label wider than the gutter is pinned to x = 0 rather than drawn partly off the left
        // edge.
        dc.DrawText(text, new Point(Math.Max(0, x), y));
    }

    private void DrawYAxisTitle(
        DrawingContext dc,
        Typeface typeface,
        double pixelsPerDip,
        double titleGutter,
        double plotTop,
        double plotBottom)
    {
        var text = MakeText(Unit, typeface, pixelsPerDip);
        double slotCenterX = titleGutter / 2;
        double slotCenterY = (plotTop + plotBottom) / 2;

        // The text is rotated -90 degrees about the centre of the title slot. Because it is
        // centred on that same point, it stays centred after rotation and reads bottom to top.
        dc.PushTransform(new RotateTransform(-90, slotCenterX, slotCenterY));
        dc.DrawText(text, new Point(slotCenterX - text.Width / 2, slotCenterY - text.Height / 2));
        // Pop undoes the rotation so nothing drawn later is rotated.
        dc.Pop();
    }

    private void DrawTimeLabels(
        DrawingContext dc,
        Typeface typeface,
        double pixelsPerDip,
        List<(double Seconds, string Label)> ticks,
        Func<double, double> mapX,
        double plotLeft,
        double plotRight,
        double plotBottom)
    {
        if (ticks.Count == 0) return;

        double bottomLabelY = plotBottom + TimeLabelOffset;

        var entries = ticks
            .Select(t =>
            {
                double x = mapX(t.Seconds);
                var text = MakeText(t.Label, typeface, pixelsPerDip);
                // Each label is centred on its tick but clamped inside the plot's horizontal
                // range. The Math.Max keeps the clamp range valid when a label is wider than the
                // whole plot.
                return (X: Math.Clamp(x - text.Width / 2, plotLeft, Math.Max(plotLeft, plotRight - text.Width)), text.Width, Text: text);
            })
            .OrderBy(p => p.X)
            .ToList();

        // Always render the first and last entries so both ends of the axis have a time label even when
        // computed widths crowd the middle ticks out.
        int lastIndex = entries.Count - 1;
        // Middle labels must end at least 4 DIPs before the last label's left edge. The last label
        // always wins over a crowded neighbour.
        double minLeft = entries[lastIndex].X;

        dc.DrawText(entries[0].Text, new Point(entries[0].X, bottomLabelY));

        double prevRight = entries[0].X + entries[0].Width;

        for (int i = 1; i < lastIndex; i++)
        {
            double left = entries[i].X;
            double right = left + entries[i].Width;

            // A middle label is skipped when it starts within 4 DIPs of the previously drawn
            // label. prevRight only advances for labels actually drawn.
            if (left < prevRight + 4) continue;
            if (right > minLeft - 4) continue;

            dc.DrawText(entries[i].Text, new Point(left, bottomLabelY));
            prevRight = right;
        }

        // With a single entry, the first and last are the same label, so it is drawn only once.
        if (lastIndex > 0)
        {
            dc.DrawText(entries[lastIndex].Text, new Point(entries[lastIndex].X, bottomLabelY));
        }
    }

    /// <summary>
    /// Emits axis waypoints: a leading "now" at zero, then steps labelled in seconds, minutes or
    /// hours depending on the run length. Each returned <c>Seconds</c> is the distance from the
    /// right edge (newest sample).
    /// </summary>
    private List<(double Seconds, string Label)> GenerateTimeTicks(double totalSeconds)
    {
        // The "now" tick at 0 is always present, even for an empty or single-sample run.
        var ticks = new List<(double Seconds, string Label)> { (0, NowLabel) };

        if (totalSeconds <= 0) return ticks;

        // Runs shorter than a minute are labelled in seconds, runs shorter than an hour in minutes,
        // and longer runs in hours.
        XAxisUnit timeUnit;
        // For example, 89 s is labelled in minutes: a tick at 60 s labelled "1" plus
        // MinutesSuffix. The 29 s remainder would round to the same label "1", so no end tick is
        // added.
        if (totalSeconds >= 3600)
        {
            timeUnit = XAxisUnit.Hour;
        }
        else if (totalSeconds >= 60)
        {
            timeUnit = XAxisUnit.Minute;
        }
        else
        {
            timeUnit = XAxisUnit.Second;
        }
        var culture = CultureInfo.CurrentCulture;
        string SecondsLabelFor(double seconds)
        {
            return timeUnit switch
            {
                XAxisUnit.Second => ((int)Math.Round(seconds)).ToString(culture) + SecondsSuffix,
                XAxisUnit.Minute => ((int)Math.Round(seconds / 60)).ToString(culture) + MinutesSuffix,
                _ => ((int)Math.Round(seconds / 3600)).ToString(culture) + HoursSuffix
            };
        }

        // Second-based runs pick a step that keeps the tick count low; minute runs step every 60 seconds
        // and hour runs every 3600 seconds.
        double step = timeUnit == XAxisUnit.Second ? ChooseSecondStep(totalSeconds) : timeUnit == XAxisUnit.Hour ? 3600 : 60;

        // The 0.001 tolerance keeps the final step when repeated addition lands just above an
        // exact multiple of totalSeconds.
        for (double t = step; t <= totalSeconds + 0.001; t += step)
        {
            ticks.Add((t, SecondsLabelFor(t)));
        }

        // Append an end-most anchor at the exact elapsed time if the run's length didn't fall
        // evenly on a multiple of the chosen step. This keeps intermediate positions anchored
        // to round numbers while never dropping the endpoint completely off the axis.
        var lastTick = ticks[ticks.Count - 1].Seconds;
        // Remainders of half a second or less are left unlabelled. The last step tick already sits
        // close enough to the edge.
        if (totalSeconds - lastTick > 0.5)
        {
            var endLabel = SecondsLabelFor(totalSeconds);
            // An end label that rounds to the same text as the previous tick is skipped, so the
            // same label never appears twice.
            if (endLabel != ticks[ticks.Count - 1].Label)
            {
                ticks.Add((totalSeconds, endLabel));
            }
        }

        return ticks;
    }

    private static double ChooseSecondStep(double totalSeconds)
    {
        // Smallest candidate step that keeps at most 6 ticks on the axis.
        double[] steps = { 2, 5, 10, 15, 30 };
        foreach (var candidate in steps)
        {
            // For example, a 40 s run gives 40/2 = 20 and 40/5 = 8, both too many ticks, so the
            // step is 10 (4 ticks).
            if (totalSeconds / candidate <= 6) return candidate;
        }
        return 30;
    }

    private double MapTimeSecondsAgoToX(double secondsAgo, double plotRight, double plotWidth, double totalSeconds)
    {
        // With no elapsed time every position maps to the right edge, which avoids dividing by
        // zero.
        double frac = totalSeconds > 0 ? secondsAgo / totalSeconds : 0;
        return plotRight - frac * plotWidth;
    }

    private enum XAxisUnit
    {
        Second,
        Minute,
        Hour,
    }
}
