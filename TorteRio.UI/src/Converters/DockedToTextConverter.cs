using System;
using System.Globalization;
using System.Windows.Data;

namespace TorteRio.UI.Converters;

/// <summary>
/// Multi-value converter that selects a display string based on a boolean
/// "IsDocked" flag together with two text alternatives supplied as the
/// remaining converter values. The same setting can have one phrasing when
/// the viewer is docked and another when the viewer is standalone.
/// </summary>
/// <remarks>
/// Expected <c>values</c> order: {isDocked, dockedText, standaloneText}.
/// The converter is intentionally tolerant: a non-bool first value is treated
/// as <c>false</c>, and missing text alternates fall back to an empty string.
/// </remarks>
public sealed class DockedToTextConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var isDocked = false;
        // A missing or non-bool first value leaves isDocked false, so the standalone text is
        // chosen.
        if (values.Length > 0 && values[0] is bool flag)
            isDocked = flag;

        // A null or non-string alternative becomes an empty string, so the binding never receives
        // null.
        var dockedText = values.Length > 1 ? values[1] as string ?? string.Empty : string.Empty;
        var standaloneText = values.Length > 2 ? values[2] as string ?? string.Empty : string.Empty;

        // Both alternatives are read before choosing, but only the selected one is returned.
        return isDocked ? dockedText : standaloneText;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
