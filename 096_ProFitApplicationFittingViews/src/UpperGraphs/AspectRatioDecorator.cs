using System;
using System.Windows;
using System.Windows.Controls;

namespace ProFit.Application.FittingViews.UpperGraphs
{
    /// <summary>
    /// Holds its child at a fixed width-to-height ratio (AspectRatio, 1 by default) inside the space it is given,
    /// centred; the upper graphs view gives a graph wrapped in it a top margin of its own.
    /// </summary>
    public class AspectRatioDecorator : Decorator
    {
        public static readonly DependencyProperty AspectRatioProperty =
            DependencyProperty.Register(nameof(AspectRatio), typeof(double), typeof(AspectRatioDecorator),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure), IsValidRatio);

        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        private static bool IsValidRatio(object value)
        {
            var ratio = (double)value;
            return ratio > 0 && !double.IsInfinity(ratio) && !double.IsNaN(ratio);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var size = Fit(constraint);
            Child?.Measure(size);
            return size;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var size = Fit(arrangeSize);
            Child?.Arrange(new Rect(new Point((arrangeSize.Width - size.Width) / 2, (arrangeSize.Height - size.Height) / 2), size));
            return arrangeSize;
        }

        /// <summary>
        /// The largest size of the ratio inside the available one; an unbounded side follows the bounded one, and
        /// with both unbounded the child's own desired width decides.
        /// </summary>
        private Size Fit(Size available)
        {
            double width = available.Width;
            double height = available.Height;
            if (double.IsInfinity(width) && double.IsInfinity(height))
            {
                Child?.Measure(available);
                width = Child?.DesiredSize.Width ?? 0;
                return new Size(width, width / AspectRatio);
            }
            if (double.IsInfinity(width) || width > height * AspectRatio)
            {
                width = height * AspectRatio;
            }
            else
            {
                height = width / AspectRatio;
            }
            return new Size(Math.Max(0, width), Math.Max(0, height));
        }
    }
}
