/*
 * Converts a real-time acoustic view into the gain for one band: how far the band level lies above
 * the estimated input level, clamped at zero. The band index comes from an int parameter. Band 62
 * and input 55 give 7, while band 55 and input 62 give 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class RealTimeDataToGainConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert( object value, Type targetType, object parameter,
                              CultureInfo culture )
        {
            var view = value as IRealTimeDataAcousticView;
            if (( view != null ) && ( parameter is int ))
            {
                var bandLevels = view.BandLevels.ToArray();
                var inputLevel = view.EstimatedInputLevel.ToArray();
                int index = (int)parameter;
                if (( index <= bandLevels.GetUpperBound( 0 )) &&
                    ( index <= inputLevel.GetUpperBound( 0 )))
                {
                    return Math.Max( 0d, bandLevels[index] - inputLevel[index] );
                }
            }

            // A non-view value, a non-int parameter or an index past either array all yield 0.
            return 0;
        }

        public object ConvertBack( object value, Type targetType, object parameter,
                                  CultureInfo culture )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
