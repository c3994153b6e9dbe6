/*
 * Multi-value converter that maps one band's real-time level to a vertical pixel position on a
 * graph. The band index, the graph and whether the input or the output series is shown come from
 * properties set on the instance, not from the converter parameter. Only the first bound value,
 * the acoustic view, is read. The level is clamped at zero before GraphControl.YAxis.ToPix
 * converts it, and 0 is returned for a non-view value, an index past the array or a data type
 * other than Input or Output.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using PRINOZO.Fitting.Services.RealTime;
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    public class RealTimeDataToPixelYConverter : IMultiValueConverter
    {
        #region Properties

        public GraphControl GraphControl { get; set; }
        public int Index { get; set; }
        public RealTimeDataType RealTimeDataType { get; set; }

        #endregion

        #region IMultiValueConverter implementation

        public object Convert( object[] values, Type targetType, object parameter,
                              CultureInfo culture )
        {
            double result = 0;

            var view = values[0] as IRealTimeDataAcousticView;

            if (view != null)
            {
                if(RealTimeDataType== RealTimeDataType.Output)
                {
                    var levels = view.BandLevels.ToArray();
                    if (Index <= levels.GetUpperBound(0))
                    {
                        result = GraphControl.YAxis.ToPix(Math.Max(0d, view.BandLevels[Index]));
                    }
                }
                else if (RealTimeDataType == RealTimeDataType.Input)
                {
                    var levels = view.EstimatedInputLevel.ToArray();
                    if (Index <= levels.GetUpperBound(0))
                    {
                        result = GraphControl.YAxis.ToPix(Math.Max(0d, view.EstimatedInputLevel[Index]));
                    }
                }
            }

            return result;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
