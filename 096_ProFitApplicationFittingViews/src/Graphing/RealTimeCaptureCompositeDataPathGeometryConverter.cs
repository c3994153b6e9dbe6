/*
 * Draws the minimum-to-maximum band of one Y data set from one side's real-time capture as a
 * single closed figure in pixels. values[0] locates the enclosing GraphControl, values[1] is the
 * composite capture data and values[2] the FittingSide. YDataPointsIndex picks the data set. The
 * outline runs forward along the minimum points and back along the maximum points, and IsClosed
 * joins it. Each failed check returns a geometry with one empty figure.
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
    public class RealTimeCaptureCompositeDataPathGeometryConverter : IMultiValueConverter
    {
        /// <summary>
        /// Must be below the side's YDataPointCount; for example, a count of 2 accepts 0 and 1, and
        /// 2 gives the empty geometry.
        /// </summary>
        public int YDataPointsIndex { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var firstPathSegments = new PathSegmentCollection();
            var firstPathFigure = new PathFigure
            {
                Segments = firstPathSegments
            };

            var returnPathGeometry = new PathGeometry
            {
                Figures = new PathFigureCollection()
                {
                    firstPathFigure
                }
            };

            if (values.Length < 3)
            {
                return returnPathGeometry;
            }

            if (!(values[0] is DependencyObject))
            {
                return returnPathGeometry;
            }

            if (!(values[1] is RealTimeCaptureCompositeData))
            {
                return returnPathGeometry;
            }

            if (!(values[2] is FittingSide))
            {
                return returnPathGeometry;
            }


            GraphControl owningGraphCtrl = GraphControl.FindOuterGraphControl(values[0] as DependencyObject);
            if (owningGraphCtrl == null)
            {
                return returnPathGeometry;
            }

            IAxis xAxis = owningGraphCtrl.XAxis;
            IAxis yAxis = owningGraphCtrl.YAxis;

            RealTimeCaptureCompositeData realTimeData = (RealTimeCaptureCompositeData)values[1];
            // Right picks RightData; every other side value uses LeftData.
            RealTimeCaptureData captureData = (FittingSide)values[2] == FittingSide.Right ? realTimeData.RightData : realTimeData.LeftData;
            if (captureData == null)
            {
                return returnPathGeometry;
            }

            if (captureData.YDataPointCount <= YDataPointsIndex)
            {
                return returnPathGeometry;
            }

            double[] xPoints = captureData.XDataPoints;
            if (xPoints == null)
            {
                return returnPathGeometry;
            }
            // The point count comes from the X array, and the minimum and maximum arrays are read
            // at the same indices.
            int count = xPoints.GetLength(0);
            double[] minY = captureData.GetYDataPoints(YDataPointsIndex).YMinimumPoints;
            double[] maxY = captureData.GetYDataPoints(YDataPointsIndex).YMaximumPoints;
            if (minY == null || maxY == null || count == 0)
            {
                return returnPathGeometry;
            }

            firstPathFigure.StartPoint = new Point(xAxis.ToPix(xPoints[0]), yAxis.ToPix(minY[0]));
            firstPathFigure.IsClosed = true;
            for (int i = 1; i < count; i++)
            {
                firstPathSegments.Add(new LineSegment(new Point(xAxis.ToPix(xPoints[i]), yAxis.ToPix(minY[i])), true));
            }

            // Example with three samples: start at min0, add segments to min1 and min2, then to
            // max2, max1 and max0. Closing draws max0 back to min0, so both ends are vertical
            // edges.
            for (int i = count - 1; i >= 0; i--)
            {
                firstPathSegments.Add(new LineSegment(new Point(xAxis.ToPix(xPoints[i]), yAxis.ToPix(maxY[i])), true));
            }
            return returnPathGeometry;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
