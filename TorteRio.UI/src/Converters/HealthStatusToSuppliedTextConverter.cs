/*
 * Returns one of the caller-supplied strings chosen by health status, treating every status other
 * than Good, Degraded and Failed as pending.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an <see cref="AdvisorHealthStatus"/> to one of four
/// supplied text strings. The MultiBinding parameters are
/// (status, goodText, degradedText, failedText, pendingText).
/// </summary>
public sealed class HealthStatusToSuppliedTextConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture)
    {
        // An empty array or a non-enum first value falls back to default(AdvisorHealthStatus), the
        // enum's zero value, which then goes through the same switch as any other status.
        var status = values.Length > 0 && values[0] is AdvisorHealthStatus s
            ? s
            : default;
        // A missing slot or a non-string value becomes an empty string, so a short array such as
        // {status, good} gives "" for every other status.
        var goodText = values.Length > 1 ? values[1] as string ?? string.Empty : string.Empty;
        var degradedText = values.Length > 2 ? values[2] as string ?? string.Empty : string.Empty;
        var failedText = values.Length > 3 ? values[3] as string ?? string.Empty : string.Empty;
        var pendingText = values.Length > 4 ? values[4] as string ?? string.Empty : string.Empty;

        // Only the three named statuses have their own text; Pending and any other value return
        // pendingText.
        return status switch
        {
            AdvisorHealthStatus.Good => goodText,
            AdvisorHealthStatus.Degraded => degradedText,
            AdvisorHealthStatus.Failed => failedText,
            _ => pendingText
        };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
