using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts an enum value to a WPF <see cref="Visibility"/> value.
/// <br/>
/// Pass <c>"Invert:&lt;value&gt;"</c> as the converter parameter to invert the mapping:
/// the element shows when the source does NOT equal &lt;value&gt;.
/// </summary>
public sealed class EnumToVisibilityConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Without a string parameter there is nothing to compare against, so the element stays
        // collapsed.
        if (value == null || parameter is not string param)
            return Visibility.Collapsed;

        var current = value.ToString() ?? string.Empty;

        // Example: "Invert:Connected" compares against "Connected" and shows the element for every
        // other value.
        if (param.StartsWith("Invert:", StringComparison.OrdinalIgnoreCase))
        {
            // 7 is the length of the "Invert:" prefix.
            var target = param[7..];
            return current.Equals(target, StringComparison.OrdinalIgnoreCase)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        // The comparison uses the enum name text, ignoring case, so the parameter must spell the
        // member name.
        return current.Equals(param, StringComparison.OrdinalIgnoreCase)
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
