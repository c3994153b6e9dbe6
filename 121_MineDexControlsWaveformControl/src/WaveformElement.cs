/*
 * Draws a waveform as a filled band between per-column minimum and maximum sample values. Each
 * arrange pass builds two frozen geometries through GenerateGeometry: one across the whole width,
 * and one cut short at CurrentPositionPercentage. OnRender then draws a centre line and both
 * geometries under a transform that maps the data range onto the element's height. Changes to
 * Waveform or the position trigger both arrange and render, while brush changes trigger only a
 * render with the existing geometry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ProFit.Framework.WaveForm;

namespace MineDex.Controls.WaveformControl
{
    public class WaveformElement : FrameworkElement
    {
        public static readonly DependencyProperty WaveformProperty =
            DependencyProperty.Register("Waveform", typeof(WFMData), typeof(WaveformElement),
                new FrameworkPropertyMetadata(default(WFMData),
                FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public WFMData Waveform
        {
            get { return (WFMData)(GetValue(WaveformProperty)); }
            set { SetValue(WaveformProperty, value); }
        }

        public static readonly DependencyProperty WaveformBrushProperty =
            DependencyProperty.Register("WaveformBrush", typeof(Brush), typeof(WaveformElement),
                new FrameworkPropertyMetadata(default(Brush),
                FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush WaveformBrush
        {
            get { return (Brush)GetValue(WaveformBrushProperty); }
            set { SetValue(WaveformBrushProperty, value); }
        }

        public static readonly DependencyProperty WaveformCurrentPositionBrushProperty =
            DependencyProperty.Register("WaveformCurrentPositionBrush", typeof(Brush), typeof(WaveformElement),
                new FrameworkPropertyMetadata(default(Brush),
                FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush WaveformCurrentPositionBrush
        {
            get { return (Brush)GetValue(WaveformCurrentPositionBrushProperty); }
            set { SetValue(WaveformCurrentPositionBrushProperty, value); }
        }

        /// <summary>
        /// Used as a fraction, where 1.0 covers the full waveform: at 0.5 with 400 drawable
        /// columns, the overlay gets 200 points.
        /// </summary>
        public static readonly DependencyProperty CurrentPositionPercentageProperty =
            DependencyProperty.Register("CurrentPositionPercentage", typeof(double), typeof(WaveformElement),
                new FrameworkPropertyMetadata(default(double),
                FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        public double CurrentPositionPercentage
        {
            get { return (double)GetValue(CurrentPositionPercentageProperty); }
            set { SetValue(CurrentPositionPercentageProperty, value); }
        }

        /// <summary>
        /// Rebuilt on every arrange and read by OnRender, so arrange must run before a render can
        /// show current data.
        /// </summary>
        private StreamGeometry _waveformGeometry;
        private StreamGeometry _waveformCurrentPositionGeometry;

        protected override Size ArrangeOverride(Size finalSize)
        {
            this._waveformGeometry = new StreamGeometry();
            using (var streamGeometryContext = this._waveformGeometry.Open())
            {
                GenerateGeometry(streamGeometryContext, finalSize, 1.0);
            }
            // Freezing makes the geometry immutable, so WPF can render it without tracking
            // changes.
            this._waveformGeometry.Freeze();

            this._waveformCurrentPositionGeometry = new StreamGeometry();
            using (var streamGeometryContext = this._waveformCurrentPositionGeometry.Open())
            {
                GenerateGeometry(streamGeometryContext, finalSize, this.CurrentPositionPercentage);
            }
            this._waveformCurrentPositionGeometry.Freeze();

            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var middle = this.ActualHeight / 2;

            drawingContext.DrawLine(new Pen(this.WaveformBrush, 1.0), new Point(0, middle), new Point(this.ActualWidth, middle));

            double scale;
            var delta = this.Waveform.Maximum - this.Waveform.Minimum;
            if (delta == 0)
            {
                scale = -1.0;
            }
            else
            {
                // Negative, so larger values go up. With height 100, Minimum -1 and Maximum 1,
                // scale is -50: after the +50 translate, a value of 1 lands at y 0 and -1 lands at
                // y 100.
                scale = this.ActualHeight / delta * -1.0;
            }

            var transformGroup = new TransformGroup();
            // TransformGroup applies its children in order, so data values are scaled first and
            // then shifted to the vertical middle.
            transformGroup.Children.Add(new ScaleTransform(1.0, scale));
            transformGroup.Children.Add(new TranslateTransform(0, this.ActualHeight / 2));
            drawingContext.PushTransform(transformGroup);

            // The full waveform is painted first so the current-position overlay covers its played
            // part.
            drawingContext.DrawGeometry(this.WaveformBrush, null, this._waveformGeometry);
            drawingContext.DrawGeometry(this.WaveformCurrentPositionBrush, null, this._waveformCurrentPositionGeometry);
            drawingContext.Pop();
        }

        /// <summary>
        /// Writes one closed, filled figure: along the maxima from left to right, then back along
        /// the minima. It writes nothing when the size is zero, Waveform equals its default, there
        /// are no samples, or Maximum equals Minimum.
        /// </summary>
        private void GenerateGeometry(
            StreamGeometryContext streamGeometryContext,
            Size waveformElementSize,
            double percentage)
        {
            var width = waveformElementSize.Width;
            var height = waveformElementSize.Height;

            if (width == 0 || height == 0)
                return;

            var waveform = this.Waveform;
            if (waveform.Equals(default(WFMData))) return;

            var waveformLength = this.Waveform.MaximumData.GetLength(0);
            if (waveformLength == 0) return;

            var waveformMinimum = this.Waveform.Minimum;
            var waveformDelta = this.Waveform.Maximum - waveformMinimum;
            if (waveformDelta == 0) return;

            double xDivider = double.NaN;
            double xMultiplier = double.NaN;

            int targetLength;
            // Fewer samples than pixels spreads them out. With 100 samples at width 400, there are
            // 100 points 4 pixels apart. Otherwise there is one point per pixel. With 1000 samples
            // at width 400, xMultiplier is 2.5 and point 3 reads sample 8, because Convert.ToInt32
            // rounds 7.5 to even.
            if (waveformLength < width)
            {
                targetLength = waveformLength;
                xDivider = width / waveformLength;
                xMultiplier = 1.0;
            }
            else
            {
                targetLength = Convert.ToInt32(width);
                xDivider = 1.0;
                xMultiplier = waveformLength / width;
            }

            // Cuts off the point count for the position overlay; 1.0 keeps all points.
            targetLength = Convert.ToInt32(targetLength * percentage);

            var minimumPoints = new Point[targetLength];
            var maximumPoints = new Point[targetLength];

            for (int x = 0; x < targetLength; x++)
            {
                // The clamp keeps a rounded-up index inside the array at the right edge.
                var dataIndex = Math.Min(Convert.ToInt32(x * xMultiplier), this.Waveform.MinimumData.Length - 1);
                var targetX = Convert.ToInt32(x * xDivider);

                var minimum = this.Waveform.MinimumData[dataIndex];
                var maximum = this.Waveform.MaximumData[dataIndex];

                minimumPoints[x] = new Point(targetX, minimum);
                maximumPoints[x] = new Point(targetX, maximum);
            }

            // The figure starts at data value zero on the left edge, and closing it draws back to
            // that point.
            streamGeometryContext.BeginFigure(new Point(0, 0), true, true);
            streamGeometryContext.PolyLineTo(maximumPoints, true, true);
            // Reversing the minima makes the lower edge run right to left, so together with the
            // upper edge it forms one outline.
            streamGeometryContext.PolyLineTo(minimumPoints.Reverse().ToArray(), true, true);
        }
    }
}
