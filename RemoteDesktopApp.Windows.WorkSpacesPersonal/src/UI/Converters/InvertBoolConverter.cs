/*
 * Binding converter that negates bool values in both directions and returns any other value, null
 * included, unchanged instead of coercing it to false.
 */
using System.Windows.Data;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Converters;

public class InvertBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return !boolValue;
        }
        // A non-bool reaches the target as-is, so the target property must accept it.
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return !boolValue;
        }
        return value;
    }
}
