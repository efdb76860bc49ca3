/*
 * Shows the bound element only when the value is exactly true and collapses it for false, null or
 * any other type; ConvertBack yields true only for Visible.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Converters;

public class RelativeMouseModeToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Collapse on anything but exactly "true", so the cue stays hidden
        // until RelativeMouseMode flips.
        if (value is bool b)
        {
            return b ? Visibility.Visible : Visibility.Collapsed;
        }
        return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is Visibility visibility)
        {
            // Hidden and Collapsed both convert back to false.
            return visibility == Visibility.Visible;
        }
        return false;
    }
}
