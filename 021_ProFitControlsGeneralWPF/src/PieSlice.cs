using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFit.Controls.General.WPF
{
    /// <summary>
    /// A wedge of the ellipse that fills the shape's Width and Height: it starts at RotationAngle and
    /// sweeps Angle degrees clockwise, both measured like a RotateTransform, from the 3 o'clock direction.
    /// Both are dependency properties, so storyboards can animate them.
    /// </summary>
    public class PieSlice : Shape
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
            nameof(Angle), typeof(double), typeof(PieSlice), new FrameworkPropertyMetadata(90.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register(
            nameof(RotationAngle), typeof(double), typeof(PieSlice), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Angle
        {
            get => (double)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }

        public double RotationAngle
        {
            get => (double)GetValue(RotationAngleProperty);
            set => SetValue(RotationAngleProperty, value);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                double radiusX = double.IsNaN(Width) ? 0 : Width / 2;
                double radiusY = double.IsNaN(Height) ? 0 : Height / 2;
                var center = new Point(radiusX, radiusY);

                Point PointAt(double degrees) => new Point(
                    center.X + radiusX * Math.Cos(degrees * Math.PI / 180),
                    center.Y + radiusY * Math.Sin(degrees * Math.PI / 180));

                var figure = new PathFigure { StartPoint = center, IsClosed = true, IsFilled = true };
                figure.Segments.Add(new LineSegment(PointAt(RotationAngle), true));
                figure.Segments.Add(new ArcSegment(PointAt(RotationAngle + Angle), new Size(radiusX, radiusY), 0, Angle > 180, SweepDirection.Clockwise, true));
                return new PathGeometry(new[] { figure });
            }
        }
    }
}
