/*
 * Holds two one-way WPF binding converters for frequency translation graph items. The first picks
 * a per-memory flag from a bound List<bool>, using an index given as the converter parameter. The
 * second combines four bound values into a Visibility for regions on a graph that shows more than
 * one fitting side. Any input that does not fit their checks yields false or Collapsed rather than
 * an error, and both ConvertBack methods throw NotSupportedException.
 */
namespace ProFit.Application.FittingViews.FittingGraphs
{
    using common = ProFit.Framework.Components;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// A converter to determine if frequency tranlation memory is enabled for a specified memory index.
    /// </summary>
    public class FrequencyTranslationIsEnabledForMemoryIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter becomes an empty string, which fails TryParse, so the result is
            // false.
            string indexString = parameter?.ToString() ?? string.Empty;

            if (int.TryParse(indexString, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out int index))
            {
                // A value that is not a List<bool>, or an index outside 0 to Count-1, falls
                // through to false instead of throwing. For example, parameter "1" with [false,
                // true] gives true, and "2" gives false.
                if (value is List<bool> boolList)
                {
                    if (index >= 0 && index < boolList.Count)
                    {
                        return boolList[index];
                    }
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// A converter to specify which frequency translation regions are visible in a multi graph context.
    /// </summary>
    public class FrequencyTranslationRegionVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The result stays Collapsed unless every check below passes, including when the array
            // does not hold exactly four values.
            Visibility isVisible = Visibility.Collapsed;

            try
            {
                if (values.Count() == 4)
                {
                    // The expected order is the flag, the current side, the side this curve item
                    // belongs to, and show-only-on-current-side. A value of another type makes a
                    // cast throw, and the catch then leaves Collapsed.
                    var flag = (bool)values[0];
                    var side = (common.FittingSide)values[1];
                    var sideCurveItemIsFor = (common.FittingSide)values[2];
                    var showOnlyOnCurrentSide = (bool)values[3];

                    // Only an item for the other side can become visible. For example, if the
                    // item's side differs from the current side, flag is true and
                    // showOnlyOnCurrentSide is false, the result is Visible. An item for the
                    // current side is always Collapsed.
                    if (sideCurveItemIsFor != side)
                    {
                        if (flag && !showOnlyOnCurrentSide)
                        {
                            isVisible = Visibility.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Debug builds raise an assertion with the exception message. In release builds
                // the call is compiled out, so the exception is swallowed and Collapsed is
                // returned.
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }

            return isVisible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
