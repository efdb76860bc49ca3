using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts a Boolean to a WPF <see cref="Visibility"/> value.
/// True → Visible, False → Collapsed.
/// </summary>
public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Ints are also accepted, so a nonzero count shows the element and zero hides it; any
        // other type counts as false.
        var flag = value is bool b ? b : value is int i && i != 0;

        // parameter "Invert" reverses the mapping
        var param = parameter as string;
        // Only the exact word Invert, in any letter case, flips the result; other parameters are
        // ignored.
        if (param != null && param.Equals("Invert", StringComparison.OrdinalIgnoreCase))
            flag = !flag;

        return flag ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
