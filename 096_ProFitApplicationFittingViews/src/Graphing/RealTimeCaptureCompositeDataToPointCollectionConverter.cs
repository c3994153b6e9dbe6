/*
 * Maps the average points of one Y data set from one side's real-time capture to a PointCollection
 * in pixels, for a line through the samples. values[0] locates the enclosing GraphControl whose
 * axes do the mapping, values[1] is the composite capture data and values[2] the FittingSide.
 * YDataPointsIndex picks the data set. Any failed check returns an empty collection rather than
 * null.
 */
using ProFit.Application.FittingLogicCore.RealTime;
using ProFit.Framework.Components;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    public class RealTimeCaptureCompositeDataToPointCollectionConverter : IMultiValueConverter
    {
        /// <summary>
        /// Must be below the side's YDataPointCount; at or above it the result is empty.
        /// </summary>
        public int YDataPointsIndex { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            PointCollection returnPointCollection = new PointCollection();

            if (values.Length < 3)
            {
                return returnPointCollection;
            }

            // Checks run in order so that each cast below is known to succeed.
            if (!(values[0] is DependencyObject))
            {
                return returnPointCollection;
            }

            if (!(values[1] is RealTimeCaptureCompositeData))
            {
                return returnPointCollection;
            }

            if (!(values[2] is FittingSide))
            {
                return returnPointCollection;
            }

            GraphControl owningGraphCtrl = GraphControl.FindOuterGraphControl(values[0] as System.Windows.DependencyObject);
            if (owningGraphCtrl == null)
            {
                return returnPointCollection;
            }

            IAxis xAxis = owningGraphCtrl.XAxis;
            IAxis yAxis = owningGraphCtrl.YAxis;

            RealTimeCaptureCompositeData realTimeData = (RealTimeCaptureCompositeData)values[1];
            // Right picks RightData; any other side value uses LeftData.
            RealTimeCaptureData captureData = (FittingSide)values[2] == FittingSide.Right ? realTimeData.RightData : realTimeData.LeftData;
            if (captureData == null)
            {
                return returnPointCollection;
            }

            if (captureData.YDataPointCount <= YDataPointsIndex)
            {
                return returnPointCollection;
            }

            double[] xPoints = captureData.XDataPoints;
            double[] yPoints = captureData.GetYDataPoints(YDataPointsIndex).YAveragePoints;

            if (xPoints == null || yPoints == null)
            {
                return returnPointCollection;
            }
            // The point count comes from the X array, and each average value is read at the same
            // index as its x. For example, x 500 with average 62 becomes (xAxis.ToPix(500),
            // yAxis.ToPix(62)).
            int creationCount = xPoints.GetLength(0);
            for (int creationIndex = 0; creationIndex < creationCount; creationIndex++)
            {
                double pixX = xAxis.ToPix(xPoints[creationIndex]);
                double pixY = yAxis.ToPix(yPoints[creationIndex]);
                returnPointCollection.Add(new Point(pixX, pixY));
            }

            return returnPointCollection;

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
