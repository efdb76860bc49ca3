/*
 * Maps a MetricHealthStatus to a frozen right-to-left fading gradient built from a Color resource.
 * It returns null when the status has no background, the resource is missing, or the colour is
 * fully transparent.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts a <see cref="MetricHealthStatus"/> to a horizontal
/// <see cref="LinearGradientBrush"/> that fades from a tinted status colour
/// to transparent. Identical palette mapping to
/// <see cref="HealthStatusToBackgroundConverter"/>, but accepts
/// <see cref="MetricHealthStatus"/> inputs.
/// </summary>
public sealed class MetricHealthStatusToBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only Good, Degraded and Failed get a key; any other metric status or non-enum input
        // returns null, which leaves no background.
        var key = value is MetricHealthStatus status
            ? status switch
            {
                MetricHealthStatus.Good => "Brand.Health.Background.Good",
                MetricHealthStatus.Degraded => "Brand.Health.Background.Degraded",
                MetricHealthStatus.Failed => "Brand.Health.Background.Failed",
                _ => (string?)null
            }
            : null;

        if (key == null)
            return null;

        // With no current Application, the lookup gives null and the type check below returns
        // null.
        var colorObj = Application.Current?.TryFindResource(key);
        // The key must resolve to a Color; a brush under the same key fails the pattern and gives
        // null, as does alpha 0.
        if (colorObj is not Color color || color.A == 0)
            return null;

        // StartPoint on the right edge and EndPoint on the left put the status colour at the
        // right, fading to transparent at the left.
        var gradient = new LinearGradientBrush
        {
            StartPoint = new Point(1, 0.5),
            EndPoint = new Point(0, 0.5)
        };
        gradient.GradientStops.Add(new GradientStop(color, 0.0));
        gradient.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
        // The frozen brush is immutable and can be used from threads other than the one that
        // created it.
        gradient.Freeze();
        return gradient;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
