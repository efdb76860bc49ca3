using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an <see cref="AdvisorHealthStatus"/> to a brush using the brand
/// palette resources for Good / Degraded / Failed, falling back to
/// Brand.Accent for Pending and unknown statuses.
/// </summary>
public sealed class HealthStatusToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Pending and any unknown or non-enum value share the accent brush.
        var key = value is AdvisorHealthStatus status
            ? status switch
            {
                AdvisorHealthStatus.Good => "Brand.Status.Success",
                AdvisorHealthStatus.Degraded => "Brand.Status.Warning",
                AdvisorHealthStatus.Failed => "Brand.Status.Error",
                _ => "Brand.Accent"
            }
            : "Brand.Accent";
        // The resource is returned as found, without a type check; gray is used only when no
        // application or resource exists.
        return Application.Current?.TryFindResource(key)
               ?? new SolidColorBrush(Colors.Gray);
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
