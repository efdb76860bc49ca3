using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts a <see cref="MetricHealthStatus"/> to a brush using the brand
/// palette resources for Good / Degraded / Failed, falling back to the
/// neutral primary text brush for any unknown status. Mirrors
/// <see cref="HealthStatusToColorConverter"/> but accepts the metric enum.
/// </summary>
public sealed class MetricHealthStatusToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Unknown statuses use the primary text brush, not the accent used by the advisor variant.
        var key = value is MetricHealthStatus status
            ? status switch
            {
                MetricHealthStatus.Good => "Brand.Status.Success",
                MetricHealthStatus.Degraded => "Brand.Status.Warning",
                MetricHealthStatus.Failed => "Brand.Status.Error",
                _ => "Brand.Text.Primary"
            }
            : "Brand.Text.Primary";
        // Gray appears only when no resource is found; a resource of another type is returned as
        // is.
        return Application.Current?.TryFindResource(key)
               ?? new SolidColorBrush(Colors.Gray);
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
