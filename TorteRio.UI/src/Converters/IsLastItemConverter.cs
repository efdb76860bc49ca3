using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace TorteRio.UI.Converters;

/// <summary>
/// Single-value converter that returns <c>true</c> when applied to a
/// <see cref="ContentPresenter"/> representing an <c>ItemsControl</c> item
/// at the final index of the underlying collection, and <c>false</c> for
/// every other item. Used to suppress per-row divider lines on the last
/// row of a list.
/// </summary>
public sealed class IsLastItemConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The binding must pass the item container itself, such as via RelativeSource Self, not
        // the data item.
        if (value is not ContentPresenter cp)
            return false;

        var itemsControl = ItemsControl.ItemsControlFromItemContainer(cp);
        if (itemsControl is null)
            return false;

        // IndexFromContainer returns -1 for an unknown container, which equals Count - 1 only when
        // the list is empty.
        var index = itemsControl.ItemContainerGenerator.IndexFromContainer(cp);
        // Recomputed only when the binding updates, so adding items later may not refresh earlier
        // rows.
        return index == itemsControl.Items.Count - 1;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
