/*
 * Computes a top-only margin for a triangle box from five multi-binding values: two distances
 * measured from the visible bounds' bottom, a label position, the detail view height, and a
 * visibility flag. A missing flag or a false one gives a zero margin. Any exception gives the
 * all-zero default Thickness.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.GlobalViews.SimulateProducts.DetailView
{
    public class OffsetToMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Indexes 0 to 4 are fixed positions, so the MultiBinding has to list its bindings
                // in this order.
                double getVisBoundsBottMinusBox = System.Convert.ToDouble(values[0], CultureInfo.GetCultureInfo("en-US"));
                double getVisBoundsBottMinusLabel = System.Convert.ToDouble(values[1], CultureInfo.GetCultureInfo("en-US"));
                double labelPosValue = System.Convert.ToDouble(values[2], CultureInfo.GetCultureInfo("en-US"));
                double detailViewHeight = System.Convert.ToDouble(values[3], CultureInfo.GetCultureInfo("en-US"));
                // The TriangleBox is not visible, return a Thickness of zero
                if (values[4] is not bool)
                {
                    return new Thickness(0);
                }
                bool visible = System.Convert.ToBoolean(values[4] is not bool ? false : System.Convert.ToBoolean(values[4], CultureInfo.GetCultureInfo("en-US")));
                if (!visible)
                {
                    return new Thickness(0);
                }
                // Worked example: box 20, label bound 50, labelPos 35 gives a label-based margin
                // of max(50-35,0)=15 and a distance of max(35-50+20,0)=5.
                double triangleBoxMarginBasedOnCurveLabelPos = Math.Max(getVisBoundsBottMinusLabel - labelPosValue, 0);
                double distanceBetweenTriangleBoxAndCurveLabel = Math.Max(labelPosValue - getVisBoundsBottMinusLabel + getVisBoundsBottMinusBox, 0);
                // In the same example, height 100 takes this branch and gives top min(20,5)=5;
                // height 30 takes the else branch and gives min(20,15)=15.
                if(labelPosValue <= detailViewHeight)
                { 
                    return new Thickness(0, Math.Min(getVisBoundsBottMinusBox, distanceBetweenTriangleBoxAndCurveLabel), 0, 0);
                }else
                {
                    return new Thickness(0, Math.Min(getVisBoundsBottMinusBox, triangleBoxMarginBasedOnCurveLabelPos), 0, 0);
                }                  
            }
            catch
            {
                // Reached when fewer than five values arrive or one cannot convert to double.
                return default(Thickness);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
