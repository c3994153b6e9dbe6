/*
 * Maps a double to a GridLength by testing it against up to three inclusive ranges in fixed order.
 * It returns the first matching result, or DefaultResult when no range matches.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.TableView
{
    public class DoubleRangeToGridLengthConverter : IValueConverter
    {
        #region Properties

        public double Low0 { get; set; }

        public double High0 { get; set; }

        public GridLength Result0 { get; set; }


        public double Low1 { get; set; }

        public double High1 { get; set; }

        public GridLength Result1 { get; set; }


        public double Low2 { get; set; }

        public double High2 { get; set; }

        public GridLength Result2 { get; set; }


        public GridLength DefaultResult { get; set; }

        #endregion

        #region Constructors

        public DoubleRangeToGridLengthConverter()
        {
            // With these defaults range 0 accepts every number, so Result0 wins unless Low0 or
            // High0 is narrowed. Ranges 1 and 2 only matter once range 0 excludes the value.
            High1 = High2 = High0 = double.PositiveInfinity;
            Low1 = Low2 = Low0 = double.NegativeInfinity;

            Result0 = new GridLength(0, GridUnitType.Star);
            DefaultResult = new GridLength(0, GridUnitType.Star);
        }

        #endregion

        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The value must be a boxed double; a boxed int or null fails this cast and ends
                // in the catch. NaN passes no comparison and falls through to DefaultResult.
                // Example: with Low0=0, High0=100, Low1=100 and High1=200, a value of 100 gives
                // Result0 because ranges are inclusive and checked in order, while 150 gives
                // Result1.
                double toTest = (double)value;

                if (toTest >= Low0 && toTest <= High0)
                    return Result0;
                else if (toTest >= Low1 && toTest <= High1)
                    return Result1;
                else if (toTest >= Low2 && toTest <= High2)
                    return Result2;

                return DefaultResult;
            }
            catch
            {
                throw new Exception();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
