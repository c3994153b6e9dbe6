using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.DataLogging
{
    /// <summary>
    /// Fills a pie piece from a brush resource. The values are, in the pie chart's order: whether the piece is
    /// disabled, the brush's resource key and the element the resource is looked up from. An enabled piece gets the
    /// brush as it is; a disabled one gets it without saturation and, when the parameter holds one, at the disabled
    /// opacity. A key that finds no brush gives no value.
    /// </summary>
    public class BrushResourceSaturationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3 || !(values[1] is string key) || !(values[2] is FrameworkElement element)
                || !(element.TryFindResource(key) is Brush brush))
            {
                return DependencyProperty.UnsetValue;
            }

            if (!(values[0] is bool isDisabled) || !isDisabled)
            {
                return brush;
            }

            Brush result;
            if (brush is SolidColorBrush solid)
            {
                result = solid.RemoveSaturation();
            }
            else
            {
                result = brush.Clone();
                if (result is GradientBrush gradient)
                {
                    foreach (GradientStop stop in gradient.GradientStops)
                    {
                        stop.Color = new SolidColorBrush(stop.Color).RemoveSaturation().Color;
                    }
                }
            }

            if (parameter is double opacity)
            {
                result.Opacity = opacity;
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
