/*
 * Builds a closed outline in pixels, one PathGeometry for filling the area between two curves.
 * values[0] locates the enclosing GraphControl and its axes, and values[1] and values[2] are
 * SortedList<int, double> curves. The first curve runs forward in key order and the second is
 * spliced in reversed, so IsClosed joins the end back to the start. Any failed check returns a
 * geometry holding one empty figure.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ProFit.Application.FittingViews.Graphing
{
    public class CurvesToPathGeometryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The empty geometry is built first so each early return hands back a drawable, empty
            // result instead of null.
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

            GraphControl owningGraphCtrl = GraphControl.FindOuterGraphControl(values[0] as System.Windows.DependencyObject);
            if (owningGraphCtrl == null)
            {
                return returnPathGeometry;
            }

            var dataPoints1 = values[1] as SortedList<int, double>;
            if (dataPoints1 == null)
            {
                return returnPathGeometry;
            }

            var dataPoints2 = values[2] as SortedList<int, double>;
            if (dataPoints2 == null)
            {
                return returnPathGeometry;
            }
            
            IAxis xAxis = owningGraphCtrl.XAxis;
            IAxis yAxis = owningGraphCtrl.YAxis;

            // Insert the first points.
            bool startPointInserted = false;
            foreach (KeyValuePair<int, double> dataPoint in dataPoints1)
            {
                Point pix = new Point(xAxis.ToPix(dataPoint.Key), yAxis.ToPix(dataPoint.Value));
                if (!startPointInserted)
                {
                    startPointInserted = true;
                    firstPathFigure.StartPoint = pix;
                    // Set only when a first point exists. With an empty first curve, StartPoint
                    // stays (0,0) and the figure stays open, while the second curve's segments are
                    // still added.
                    firstPathFigure.IsClosed = true;
                }
                else
                {
                    firstPathSegments.Add(new LineSegment(pix, true));
                }
            }

            // Backwards insert second set of points.
            // Assumption: first and second sets of points use exactly the same xVals
            int secondPointsStartIndex = firstPathSegments.Count;
            // Each point is inserted at the same index, pushing earlier ones right, which reverses
            // the order. First curve keys 1,2,3 give segments [P2,P3] and index 2; inserting Q1,
            // Q2, Q3 then leaves [P2,P3,Q3,Q2,Q1], and closing runs from Q1 back to P1.
            foreach (KeyValuePair<int, double> dataPoint in dataPoints2)
            {
                Point pix = new Point(xAxis.ToPix(dataPoint.Key), yAxis.ToPix(dataPoint.Value));
                firstPathSegments.Insert(secondPointsStartIndex, new LineSegment(pix, true));
            }

            return returnPathGeometry;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
