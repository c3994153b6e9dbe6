using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Gives the device band level of one band of a real-time frame, the band named by the parameter (its index, or the
    /// real-time channel itself). Negative levels give 0, as the pixel converter clamps them.
    /// </summary>
    public class RealTimeDataToOutputConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert( object value, Type targetType, object parameter,
                              CultureInfo culture )
        {
            var view = value as IRealTimeDataAcousticView;
            int? index = parameter is int i ? i : (parameter as IRealTimeDataChannel)?.Index;
            if (( view != null ) && index.HasValue)
            {
                var levels = GetLevels(view).ToArray();
                if (( index.Value >= 0 ) && ( index.Value <= levels.GetUpperBound( 0 )))
                {
                    return Math.Max( 0d, levels[index.Value] );
                }
            }

            // Any missing or unusable input gives 0.
            return 0d;
        }

        /// <summary>The levels of the frame this converter reads: the device band levels.</summary>
        protected virtual IReadOnlyList<double> GetLevels(IRealTimeDataAcousticView view) => view.BandLevels;

        public object ConvertBack( object value, Type targetType, object parameter,
                                  CultureInfo culture )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
