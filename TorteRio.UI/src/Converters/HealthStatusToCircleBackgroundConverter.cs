/*
 * Looks up a status brush and returns a new frozen brush with the same RGB at a fixed low alpha,
 * for the disc behind a status glyph.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an <see cref="AdvisorHealthStatus"/> to the tinted
/// 12%-opacity circle background brush used behind glyph-only status icons.
/// </summary>
public sealed class HealthStatusToCircleBackgroundConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var key = value is AdvisorHealthStatus status
            ? status switch
            {
                AdvisorHealthStatus.Good => "Brand.Status.Success",
                AdvisorHealthStatus.Degraded => "Brand.Status.Warning",
                AdvisorHealthStatus.Failed => "Brand.Status.Error",
                _ => "Brand.Accent"
            }
            : "Brand.Accent";

        // Requires a SolidColorBrush resource; for a brush of any other type or a missing key, the
        // code falls through to the transparent return below.
        if (Application.Current?.TryFindResource(key) is SolidColorBrush statusBrush)
        {
            // The resource's alpha is discarded and replaced by 0x1E, which is 30 of 255, about
            // 12%, so a half-transparent source brush still comes out at 12%.
            var tinted = new SolidColorBrush(Color.FromArgb(0x1E, statusBrush.Color.R, statusBrush.Color.G, statusBrush.Color.B));
            tinted.Freeze();
            return tinted;
        }

        // Unlike the tinted brush, this fallback is not frozen.
        return new SolidColorBrush(Colors.Transparent);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
