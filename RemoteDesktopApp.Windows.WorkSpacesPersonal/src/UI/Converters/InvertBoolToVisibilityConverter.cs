/*
 * Maps true to Collapsed and false or any non-bool to Visible; ConvertBack turns Visible into
 * false and Hidden or Collapsed into true.
 */
using System.Windows;
using System.Windows.Data;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Converters;

public class InvertBoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is bool boolValue)
        {
            return boolValue ? Visibility.Collapsed : Visibility.Visible;
        }
        return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (value is Visibility visibility)
        {
            // Hidden counts as not visible, so it converts back to true just like Collapsed.
            return visibility != Visibility.Visible;
        }
        // Non-Visibility input converts back to false, matching the Visible default of Convert.
        return false;
    }
}
