/*
 * Maps a bound pair of flags (selected, enabled) to a stroke thickness: 1.5 only when the cell is
 * both enabled and selected, otherwise 0. Missing or non-bool values make the cast or indexing
 * throw, and the catch returns 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.TableView
{
    public class SelectedToStrokeThicknessConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                              object parameter, CultureInfo culture)
        {
            try
            {
                bool selected = (bool)values[0];
                bool enabled = (bool)values[1];

                // A disabled cell gets no outline even when it is selected.
                if (!enabled)
                {
                    return 0d;
                }

                if (selected)
                {
                    return 1.5;
                }
                else
                {
                    return 0d;
                }
            }
            catch
            {
                return (double)0;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
