using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace TorteRio.UI.Converters;

/// <summary>
/// Multi-value converter that formats a string using the first value as the
/// format template and passing the remaining values as format arguments.
/// Returns an empty string when the first value is not a string or is empty.
/// </summary>
public sealed class FormatStringConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length == 0)
            return string.Empty;

        // An empty template would format to empty anyway; returning early skips the Format call.
        if (values[0] is not string format || string.IsNullOrEmpty(format))
            return string.Empty;

        var args = values.Skip(1).ToArray();
        try
        {
            // Formatting uses the binding culture, so numbers and dates in the arguments follow
            // it.
            return string.Format(culture, format, args);
        }
        catch (FormatException)
        {
            // A template whose placeholders exceed the supplied arguments, or are malformed,
            // blanks the text instead of throwing into the binding.
            return string.Empty;
        }
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
