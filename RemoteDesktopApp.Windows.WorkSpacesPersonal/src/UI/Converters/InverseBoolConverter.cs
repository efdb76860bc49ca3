/*
 * WPF binding converter that negates a bool in both directions; any non-bool value, null included,
 * becomes false instead of passing through.
 */
using System.Globalization;
using System.Windows.Data;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Converters;

/// <summary>
/// Inverts a boolean value; non-boolean input yields false.
/// </summary>
public sealed class InverseBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is bool boolValue ? !boolValue : false;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Same rule as Convert, so a two-way binding round-trips a bool unchanged.
        return value is bool boolValue ? !boolValue : false;
    }
}
