/*
 * Draws one ring sector, or a plain pie slice when InnerRadius is 0, as a WPF Shape. Its
 * dependency properties set the radii, the wedge and start angles, the center and an outward
 * offset. Changing any of them except Percentage makes WPF measure and render again, and changing
 * WedgeAngle also rewrites the read-only Percentage. On each render, DefiningGeometry asks
 * DrawGeometry to trace the outline into a StreamGeometry. DrawGeometry turns polar angles into
 * points with ComputeCartesianCoordinate, moves them to the center and by PushOut, then joins them
 * with two straight edges and two split arcs.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ProFit.Application.FittingViews.DataLogging
{
    class PiePiece : Shape
    {
        #region Dependency Properties
        /// <summary>
        /// Sets how far from the center the points named ...Inner lie, and the size of the arcs
        /// drawn through them. AffectsMeasure and AffectsRender make layout and drawing run again
        /// on change.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        public double Radius
        {
            get
            {
                return (double)GetValue(RadiusProperty);
            }
            set
            {
                SetValue(RadiusProperty, value);
            }
        }

        /// <summary>
        /// Sets how far from the center the points named ...Outer lie. At 0 those points meet at
        /// the center and the shape becomes a solid slice.
        /// </summary>
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        public double InnerRadius
        {
            get
            {
                return (double)GetValue(InnerRadiusProperty);
            }
            set
            {
                SetValue(InnerRadiusProperty, value);
            }
        }

        /// <summary>
        /// The change callback keeps Percentage in step with every new WedgeAngle value.
        /// </summary>
        public static readonly DependencyProperty WedgeAngleProperty = DependencyProperty.Register("WedgeAngle", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure, OnWedgeAngleChanged));
        /// <summary>
        /// Forwards the static callback to the instance's virtual method, so a derived class can
        /// override the reaction.
        /// </summary>
        private static void OnWedgeAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PiePiece)d).OnWedgeAngleChanged(e);
        }

        /// <summary>
        /// For example, 90 gives 0.25 and 360 gives 1.0. The value is not capped, so 450 gives
        /// 1.25, although the drawing stops at 360 degrees.
        /// </summary>
        protected virtual void OnWedgeAngleChanged(DependencyPropertyChangedEventArgs e)
        {
            // Update the Percentage Property if WedgeAngle changes
            this.Percentage = (double)e.NewValue / 360.0;
        }
        public double WedgeAngle
        {
            get
            {
                return (double)GetValue(WedgeAngleProperty);
            }
            set
            {
                SetValue(WedgeAngleProperty, value);
            }
        }

        /// <summary>
        /// Start angle in degrees. Because of the -90 shift in ComputeCartesianCoordinate, 0 points
        /// straight up and larger values turn clockwise on screen.
        /// </summary>
        public static readonly DependencyProperty RotationAngleProperty = DependencyProperty.Register("RotationAngle", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        
        public double RotationAngle
        {
            get
            {
                return (double)GetValue(RotationAngleProperty);
            }
            set
            {
                SetValue(RotationAngleProperty, value);
            }
        }

        /// <summary>
        /// Every point is computed around the origin first and then moved by CenterX and CenterY.
        /// </summary>
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        
        public double CenterX
        {
            get
            {
                return (double)GetValue(CenterXProperty);
            }
            set
            {
                SetValue(CenterXProperty, value);
            }
        }

        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double CenterY
        {
            get
            {
                return (double)GetValue(CenterYProperty);
            }
            set
            {
                SetValue(CenterYProperty, value);
            }
        }

        /// <summary>
        /// Moves the whole wedge outward along the line that halves it. It applies only when the
        /// value is above 0.
        /// </summary>
        public static readonly DependencyProperty PushOutProperty = DependencyProperty.Register("PushOut", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata((0.0), FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));
        public double PushOut
        {
            get
            {
                return (double)GetValue(PushOutProperty);
            }
            set
            {
                SetValue(PushOutProperty, value);
            }
        }

        /// <summary>
        /// Has no AffectsRender flag and a private setter. The WedgeAngle callback is the only
        /// writer.
        /// </summary>
        public static readonly DependencyProperty PercentageProperty = DependencyProperty.Register("Percentage", typeof(double), typeof(PiePiece), new FrameworkPropertyMetadata(0.0));
        public double Percentage
        {
            get
            {
                return (double)GetValue(PercentageProperty);
            }
            private set
            {
                SetValue(PercentageProperty, value);
            }
        }

        #endregion


        /// <summary>
        /// A new geometry is built every time this property is read, so it always reflects the
        /// current property values.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                // Create a StreamGeometry to use to specify myPath.
                StreamGeometry geometry = new StreamGeometry();
                geometry.FillRule = FillRule.EvenOdd;

                // Open a StreamGeometryContext that can be used to describe this StreamGeometry 
                // object's contents.
                using (StreamGeometryContext context = geometry.Open())
                {
                    // Disposing the context at the end of the using block finishes writing the
                    // figure, which must happen before Freeze.
                    DrawGeometry(context);
                }
                
                // Freeze the geometry (make it unmodifiable)
                // for additional performance benefits.
                geometry.Freeze();

                return geometry;
            }
        }

        /// <summary>
        /// Traces one closed figure: a line outward along the start angle, an arc on the Radius
        /// circle, a line back along the end angle, and an arc on the InnerRadius circle.
        /// </summary>
        private void DrawGeometry(StreamGeometryContext context)
        {
            // A zero wedge leaves the geometry empty, so nothing is drawn.
            if (this.WedgeAngle == 0.0) { return; }

            // Values above 360 are limited to one full turn.
            double totalWedgeAngle = Math.Min(360.0, this.WedgeAngle);

            // The points named ...Outer sit on the InnerRadius circle at the start, middle and end
            // angles.
            Point startOuter = ComputeCartesianCoordinate(this.RotationAngle, this.InnerRadius);
            startOuter.Offset(this.CenterX, this.CenterY);
            Point midOuter = ComputeCartesianCoordinate(RotationAngle + totalWedgeAngle / 2.0, this.InnerRadius);
            midOuter.Offset(this.CenterX, this.CenterY);
            Point endOuter = ComputeCartesianCoordinate(RotationAngle + totalWedgeAngle, InnerRadius);
            endOuter.Offset(this.CenterX, this.CenterY);

            // The points named ...Inner sit on the Radius circle at the same three angles.
            Point startInner = ComputeCartesianCoordinate(RotationAngle, Radius);
            startInner.Offset(this.CenterX, this.CenterY);
            Point midInner = ComputeCartesianCoordinate(RotationAngle + totalWedgeAngle / 2.0, Radius);
            midInner.Offset(this.CenterX, this.CenterY);
            Point endInner = ComputeCartesianCoordinate(RotationAngle + totalWedgeAngle, Radius);
            endInner.Offset(this.CenterX, this.CenterY);


            bool largeArc = (totalWedgeAngle / 2.0) > 180.0;
            
            // Push out
            if (this.PushOut > 0.0)
            {
                // Example: with RotationAngle 0, WedgeAngle 90 and PushOut 10, the halving line is
                // at 45 degrees, so every point moves by about (7.07, -7.07), up and to the right.
                Point pushOutVector = ComputeCartesianCoordinate(this.RotationAngle + totalWedgeAngle / 2.0, this.PushOut);

                startOuter.Offset(pushOutVector.X, pushOutVector.Y);
                midOuter.Offset(pushOutVector.X, pushOutVector.Y);
                endOuter.Offset(pushOutVector.X, pushOutVector.Y);
                startInner.Offset(pushOutVector.X, pushOutVector.Y);
                midInner.Offset(pushOutVector.X, pushOutVector.Y);
                endInner.Offset(pushOutVector.X, pushOutVector.Y);
            }

            // Draw the result
            Size outerArcSize = new Size(Radius, Radius);
            // When InnerRadius is 0 the arcs between the ...Outer points join identical points and
            // draw nothing.
            Size innerArcSize = new Size(InnerRadius, InnerRadius);

            // The figure is filled and closed, so the last arc ends back at startOuter.
            context.BeginFigure(startOuter, true /* is filled */, true /* is closed */);

            context.LineTo(startInner, true /* is stroked */, true /* is smooth join */);
            // Each arc is split at the middle point, so it covers at most 180 degrees. At 360
            // degrees the start and end points coincide, and going through the middle point still
            // yields a full circle.
            context.ArcTo(midInner, outerArcSize, 0.0, largeArc, SweepDirection.Clockwise, true, true);
            context.ArcTo(endInner, outerArcSize, 0.0, largeArc, SweepDirection.Clockwise, true, true);

            context.LineTo(endOuter, true /* is stroked */, true /* is smooth join */);
            // Counterclockwise here retraces the same angles as the clockwise arc above, in
            // reverse order.
            context.ArcTo(midOuter, innerArcSize, 0.0, largeArc, SweepDirection.Counterclockwise, true, true);
            context.ArcTo(startOuter, innerArcSize, 0.0, largeArc, SweepDirection.Counterclockwise, true, true);
        }

        /// <summary>
        /// Converts from Polar coordinates to Cartesian coordinates.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="radius">The radius.</param>
        /// <returns></returns>
        internal static Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            double angleRad = (Math.PI / 180.0) * (angle - 90);

            // Example: angle 90 and radius 10 give angleRad 0, so the point is (10, 0). Angle 0
            // gives about (0, -10), which is above the center because screen y grows downward.
            double x = radius * Math.Cos(angleRad);
            double y = radius * Math.Sin(angleRad);

            return new Point(x, y);
        }
    }
}
