/*
 * Turns an AdvisorHealthStatus into a frozen horizontal gradient that starts at a status colour
 * resource and fades to transparent, or into null when no such background applies.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an <see cref="AdvisorHealthStatus"/> to a
/// horizontal <see cref="LinearGradientBrush"/> that fades from a tinted
/// status colour to transparent.
/// </summary>
public sealed class HealthStatusToBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Only Good, Degraded and Failed have a background key; Pending, any other value and
        // non-enum input give null.
        var key = value is AdvisorHealthStatus status
            ? status switch
            {
                AdvisorHealthStatus.Good => "Brand.Health.Background.Good",
                AdvisorHealthStatus.Degraded => "Brand.Health.Background.Degraded",
                AdvisorHealthStatus.Failed => "Brand.Health.Background.Failed",
                _ => (string?)null
            }
            : null;

        if (key == null)
            return null;

        var colorObj = Application.Current?.TryFindResource(key);
        // The resource must be a Color, not a brush; a missing resource, another type or a fully
        // transparent colour (alpha 0) all yield no background.
        if (colorObj is not Color color || color.A == 0)
            return null;

        // Starting at x=1 and ending at x=0 places offset 0 at the right edge, so the colour sits
        // on the right and fades out toward the left.
        var gradient = new LinearGradientBrush
        {
            StartPoint = new Point(1, 0.5),
            EndPoint = new Point(0, 0.5)
        };
        gradient.GradientStops.Add(new GradientStop(color, 0.0));
        gradient.GradientStops.Add(new GradientStop(Colors.Transparent, 1.0));
        // Freezing makes the brush read-only and lets it be used from threads other than the one
        // that created it.
        gradient.Freeze();
        return gradient;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
