/*
 * Turns bound curve data into a PointCollection in pixels. values[0] serves only to locate the
 * enclosing GraphControl, whose X and Y axes map each value through ToPix; values[1] is the data.
 * A Point sequence is mapped as given, and a SortedList<int, double> is mapped by key and value.
 * Anything else, fewer than two values, or no enclosing graph gives an empty collection, never
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    /// <summary>
    /// Maps a curve keyed by integer x, or a list of points in graph units, to pixel points using
    /// the axes of the GraphControl that encloses values[0].
    /// </summary>
    public class CurveToPointCollectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            PointCollection returnPointCollection = new PointCollection();
            // Two values are needed: an element inside the graph and the data.
            if (values.Length < 2)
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

            // A point list, such as a region's outline, keeps its own order.
            if (values[1] is IEnumerable<System.Windows.Point> points)
            {
                foreach (System.Windows.Point point in points)
                {
                    returnPointCollection.Add(new System.Windows.Point(xAxis.ToPix(point.X), yAxis.ToPix(point.Y)));
                }
                return returnPointCollection;
            }

            // A SortedList enumerates in ascending key order, so the points come out sorted by x
            // whatever order they were added in.
            if (!(values[1] is SortedList<int, double>))
            {
                return returnPointCollection;
            }

            SortedList<int, double> data = (SortedList<int, double>)values[1];

            if (data == null)
            {
                return returnPointCollection;
            }

            foreach (KeyValuePair<int, double> dataPoint in data)
            {
                // Example: key 250 with value 40.5 becomes the point (xAxis.ToPix(250),
                // yAxis.ToPix(40.5)).
                double xPix = xAxis.ToPix((double)dataPoint.Key);
                double yPix = yAxis.ToPix(dataPoint.Value);
                returnPointCollection.Add(new System.Windows.Point(xPix, yPix));
            }
            return returnPointCollection;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
