/*
 * Maps an AdvisorHealthStatus value to a display word for WPF bindings, working one way only.
 */
using System.Globalization;
using System.Windows.Data;
using TorteRio.UI.Controls;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts a <see cref="AdvisorHealthStatus"/> to a de-jargoned display word.
/// </summary>
public sealed class HealthStatusToTextConverter : IValueConverter
{
    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Failed shows as "Critical", while Pending, any unlisted enum value, null or a non-status
        // input all fall back to "Checking", so the label always gets some text.
        return value is AdvisorHealthStatus status
            ? status switch
            {
                AdvisorHealthStatus.Good => "Good",
                AdvisorHealthStatus.Degraded => "Degraded",
                AdvisorHealthStatus.Failed => "Critical",
                AdvisorHealthStatus.Pending => "Checking",
                _ => "Checking"
            }
            : "Checking";
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A binding that writes back through this converter throws here.
        throw new NotSupportedException();
    }
}
