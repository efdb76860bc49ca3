using System;
using System.Collections.Generic;
using System.Globalization;

namespace RemoteDesktopApp.Windows.WorkSpacesPersonal.Models.Aperture
{
    // Converts rating responses to 1-based column index strings for submission.
    //
    // ToColumnIndexValues normalizes each selected value, whether it already is a column index or is
    // the column label text, into that string.
    // A value that is neither an index nor a known column label returns null (dropped)
    // rather than being guessed at.
    internal static class ApertureRatingIndex
    {
        /// <summary>
        /// Null or empty input yields an empty list, never null, despite the nullable return type.
        /// Output order follows input order, and duplicates are kept.
        /// </summary>
        public static IReadOnlyList<string>? ToColumnIndexValues(
            IReadOnlyList<string>? selectedValues,
            IReadOnlyList<string>? columnLabels)
        {
            if (selectedValues == null || selectedValues.Count == 0)
            {
                return Array.Empty<string>();
            }

            var result = new List<string>(selectedValues.Count);
            foreach (var selectedValue in selectedValues)
            {
                var columnIndex = ToColumnIndex(selectedValue, columnLabels);
                if (columnIndex != null)
                {
                    result.Add(columnIndex);
                }
            }

            return result;
        }

        /// <summary>
        /// Order matters: a numeric value wins over a label, then exact label match, then
        /// case-insensitive. With labels ["Poor","Good"], "2" gives "2", "good" gives "2", "3" and
        /// "Fair" give null.
        /// </summary>
        public static string? ToColumnIndex(string? selectedValue, IReadOnlyList<string>? columnLabels)
        {
            if (string.IsNullOrWhiteSpace(selectedValue))
            {
                return null;
            }

            // Surrounding whitespace is ignored for both numeric and label matching; labels
            // themselves are compared untrimmed.
            var trimmedValue = selectedValue.Trim();
            var columnCount = columnLabels?.Count ?? 0;

            // Zero, negatives and non-numbers fall through to label matching. With no labels, any
            // positive integer is accepted unchecked, e.g. "7" returns "7".
            if (int.TryParse(trimmedValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out var columnIndex) && columnIndex >= 1)
            {
                if (columnCount == 0 || columnIndex <= columnCount)
                {
                    return columnIndex.ToString(CultureInfo.InvariantCulture);
                }
            }

            // Ordinal match runs first so an exact label wins over an earlier label that differs
            // only in case.
            for (var i = 0; i < columnCount; i++)
            {
                if (string.Equals(columnLabels![i], trimmedValue, StringComparison.Ordinal))
                {
                    return (i + 1).ToString(CultureInfo.InvariantCulture);
                }
            }

            for (var i = 0; i < columnCount; i++)
            {
                if (string.Equals(columnLabels![i], trimmedValue, StringComparison.OrdinalIgnoreCase))
                {
                    return (i + 1).ToString(CultureInfo.InvariantCulture);
                }
            }

            return null;
        }
    }
}
