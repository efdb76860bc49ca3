/*
 * Maps a bool to one of two configurable values for data binding. It maps a value back to true
 * only when that value equals True.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace WorkSpacesClient.Windows.Infrastructure
{
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public T True { get; set; }
        public T False { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, non-bool values and false all yield False.
            return (value is bool && (bool)value) ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type, including null, converts back to false, and so does False
            // itself.
            return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
        }
    }
}
