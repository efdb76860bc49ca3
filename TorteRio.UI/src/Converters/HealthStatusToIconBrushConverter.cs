using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an <see cref="AdvisorHealthStatus"/> to the brand icon brush defined by the
/// active palette for the given health status. Falls back to
/// <c>Brand.Accent</c> for Pending and unknown statuses.
/// </summary>
public sealed class HealthStatusToIconBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The Pending arm gives the same key as the default arm; non-enum input also falls back to
        // accent.
        var key = value is AdvisorHealthStatus status
            ? status switch
            {
                AdvisorHealthStatus.Good => "Brand.Health.Icon.Good",
                AdvisorHealthStatus.Degraded => "Brand.Health.Icon.Degraded",
                AdvisorHealthStatus.Failed => "Brand.Health.Icon.Failed",
                AdvisorHealthStatus.Pending => "Brand.Accent",
                _ => "Brand.Accent"
            }
            : "Brand.Accent";
        // Gray is the fallback only when the lookup yields nothing; a resource of another type is
        // passed through unchanged.
        return Application.Current?.TryFindResource(key)
               ?? new SolidColorBrush(Colors.Gray);
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
