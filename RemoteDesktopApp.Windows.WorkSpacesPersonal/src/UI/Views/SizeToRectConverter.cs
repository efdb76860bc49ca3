/*
 * Multi-binding converter that builds a Rect at the origin from a width and a height, for example
 * 400 and 300 giving Rect(0, 0, 400, 300).
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.UI.Views;

public class SizeToRectConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // With fewer than two values, non-double values, or NaN, it returns the fixed 878×738 rect
        // below.
        if (values.Length >= 2 &&
            values[0] is double width &&
            values[1] is double height &&
            !double.IsNaN(width) && !double.IsNaN(height))
        {
            return new Rect(0, 0, width, height);
        }
        return new Rect(0, 0, 878, 738);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // One-way only.
        throw new NotSupportedException();
    }
}
