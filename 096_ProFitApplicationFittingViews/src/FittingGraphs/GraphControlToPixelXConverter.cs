using System;
using System.Globalization;
using System.Windows.Data;
using ProFit.Application.FittingViews.Graphing;

namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// Turns the frequency X into an x pixel on the graph control's axis. The bound values only trigger a refresh
    /// (the graph's arrange), as in the pixel Y converter.
    /// </summary>
    public class GraphControlToPixelXConverter : IMultiValueConverter
    {
        #region Properties

        public GraphControl GraphControl { get; set; }
        public double X { get; set; }

        #endregion

        #region IMultiValueConverter implementation

        public object Convert( object[] values, Type targetType, object parameter,
                              CultureInfo culture )
        {
            return GraphControl?.XAxis?.ToPix(X) ?? 0d;
        }

        public object[] ConvertBack( object value, Type[] targetTypes, object parameter,
                                    CultureInfo culture )
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
