/*
 * Converts a real-time acoustic view into the attenuation for one band: how far the estimated
 * input level rises above the band level, never below zero. The band index comes from an int
 * converter parameter. For example, input 70 and band 62 give 8, while input 55 and band 62 give
 * 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class RealTimeDataToAttenuationConverter : IValueConverter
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
                // Both arrays must reach the index; otherwise the result falls back to 0.
                if (( index <= bandLevels.GetUpperBound( 0 )) &&
                    ( index <= inputLevel.GetUpperBound( 0 )))
                {
                    // Attenuation exists if the input level is bigger than the AGCO level.
                    return Math.Max( 0d, inputLevel[index] - bandLevels[index] );
                }
            }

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
