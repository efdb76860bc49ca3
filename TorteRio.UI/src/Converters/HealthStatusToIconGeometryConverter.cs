/*
 * Picks a status glyph resource key for an AdvisorHealthStatus, falling back to the pending glyph,
 * and returns the resource as a Geometry.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an <see cref="AdvisorHealthStatus"/> to the matching
/// glyph from the active theme's <c>Icon.Status*</c> resource dictionary.
/// </summary>
public sealed class HealthStatusToIconGeometryConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Pending, unknown enum values and non-enum input all share Icon.StatusPending, so an
        // unbound status still shows a glyph.
        var key = value is AdvisorHealthStatus status
            ? status switch
            {
                AdvisorHealthStatus.Good => "Icon.StatusPositive",
                AdvisorHealthStatus.Degraded => "Icon.StatusWarning",
                AdvisorHealthStatus.Failed => "Icon.StatusNegative",
                AdvisorHealthStatus.Pending => "Icon.StatusPending",
                _ => "Icon.StatusPending"
            }
            : "Icon.StatusPending";
        // "as" returns null both when the key is missing and when the resource is not a Geometry.
        return Application.Current?.TryFindResource(key) as Geometry;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
