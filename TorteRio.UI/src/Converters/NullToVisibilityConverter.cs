/*
 * Maps null or an empty string to Collapsed and any other value, including whitespace, to Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace TorteRio.UI.Converters;

/// <summary>
/// Converts null or an empty string → Collapsed, anything else → Visible.
/// </summary>
public sealed class NullToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only the empty string counts as empty, so a string of spaces stays Visible.
        var isNull = value == null || (value is string text && string.IsNullOrEmpty(text));
        return isNull ? Visibility.Collapsed : Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
