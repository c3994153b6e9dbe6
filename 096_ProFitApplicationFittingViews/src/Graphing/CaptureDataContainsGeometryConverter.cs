/*
 * Answers, for a multi-binding, whether one side's real-time capture data has minimum points in
 * its first Y data set. values[0] is the composite capture data and values[1] the FittingSide.
 * Every failed check, and any exception, yields false instead of an error.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ProFit.Application.FittingViews.Graphing
{
    public class CaptureDataContainsGeometryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Get real-time capture data.
                RealTimeCaptureCompositeData realTimeData = values[0] as RealTimeCaptureCompositeData;
                if (realTimeData == null)
                {
                    return false;
                }

                // Get fitting side.
                if (!(values[1] is FittingSide))
                {
                    return false;
                }
                // Right picks RightData; any other side value, Binaural included, falls to
                // LeftData.
                RealTimeCaptureData captureData = (FittingSide)values[1] == FittingSide.Right ? realTimeData.RightData : realTimeData.LeftData;
                if (captureData == null)
                {
                    return false;
                }

                // Check if the first dataseries has geometry points
                if (captureData.GetYDataPoints(0).YMinimumPoints == null)
                {
                    return false;
                }

                // All set.
                return true;
            }
            catch
            {
                // Catches everything, such as an index error when fewer than two values are bound,
                // so the binding gets false.
                return false;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
